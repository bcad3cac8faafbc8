/*
 * Tags a method with an API URL; a method may carry several tags, they are not inherited, and each
 * accepts GET and POST unless Methods is changed.
 */
using System;

namespace Privobex.Web.DP
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true, Inherited = false)]
    public sealed class ApiMethodAttribute : Attribute
    {
        public ApiMethodAttribute(string url)
        {
            this.Url = url;
        }

        public string Url { get; }
        public ApiHttpMethod Methods { get; set; } = ApiHttpMethod.Get | ApiHttpMethod.Post;
    }
}
