/*
 * Holds cookie data, and GetCookieOptions turns its settings into ASP.NET Core cookie options for
 * the response.
 */
using Microsoft.AspNetCore.Http;

namespace System.Web
{
    public sealed class HttpCookie
    {
        public HttpCookie(string name, string value)
        {
            this.Name = name;
            this.Value = value;
        }

        public string Name { get; }
        public string Value { get; set; }
        public bool Secure { get; set; }
        public bool HttpOnly { get; set; }
        public DateTime? Expires { get; set; }
        public string Domain { get; set; }
        public string Path { get; set; }

        /// <summary>
        /// Needs HttpContext.Current when Domain is null or empty, because the domain then falls
        /// back to the current request's host. Path defaults to "/" when it is null.
        /// </summary>
        internal CookieOptions GetCookieOptions()
        {
            return new CookieOptions
            {
                Domain = !string.IsNullOrEmpty(this.Domain) ? this.Domain : HttpContext.Current.Request.Url.Host,
                Expires = this.Expires,
                HttpOnly = this.HttpOnly,
                Secure = this.Secure,
                Path = this.Path ?? "/"
            };
        }
    }
}
