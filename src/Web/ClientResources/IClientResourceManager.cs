using Privobex.Web;
using Privobex.Web.Controls;

namespace Privobex.Web.ClientResources
{
    /// <summary>
    /// Manages Client Resources for a particular HTTP context
    /// </summary>
    public interface IClientResourceManager : IClientResourceHost, ISimpleControl
    {
        /// <summary>
        /// Turns a relative resource path into one usable by the client.
        /// </summary>
        string ResolveResourcePath(string resourcePath);
    }
}
