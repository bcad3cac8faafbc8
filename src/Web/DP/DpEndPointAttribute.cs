using System;

namespace Privobex.Web.DP
{
    /// <summary>
    /// Indicates that an HttpModule or RouteProvider implementation will use the class containing this attribute as a DP end point.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class DpEndPointAttribute : Attribute
    {
        /// <summary>
        /// This is a marker only and holds no data; it is not inherited, so each end point class
        /// must carry it itself.
        /// </summary>
        public DpEndPointAttribute()
        {
        }
    }
}
