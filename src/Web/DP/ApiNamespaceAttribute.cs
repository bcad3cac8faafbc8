/*
 * Tags a class with an API URL and an optional RelativeTo type; a class may carry several, and
 * subclasses do not inherit them.
 */
using System;

namespace Privobex.Web.DP
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class ApiNamespaceAttribute : Attribute
    {
        public ApiNamespaceAttribute(string url)
        {
            this.Url = url;
        }

        public string Url { get; }
        public Type RelativeTo { get; set; }
    }
}
