/*
 * Read-only view of request cookies. It creates a new HttpCookie from the native name and value on
 * every lookup or enumeration, so changes to those objects never reach the request.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Http;

namespace System.Web
{
    public sealed class HttpRequestCookieCollection : IReadOnlyCollection<HttpCookie>
    {
        private readonly IRequestCookieCollection cookies;

        internal HttpRequestCookieCollection(IRequestCookieCollection cookies)
        {
            this.cookies = cookies;
        }

        /// <summary>
        /// An unknown name returns null rather than throwing.
        /// </summary>
        public HttpCookie this[string name] => this.cookies.TryGetValue(name, out var value) ? new HttpCookie(name, value) : null;
        public int Count => this.cookies.Count;

        public IEnumerator<HttpCookie> GetEnumerator()
        {
            foreach (var cookie in this.cookies)
            {
                yield return new HttpCookie(cookie.Key, cookie.Value);
            }
        }

        Collections.IEnumerator Collections.IEnumerable.GetEnumerator() => this.GetEnumerator();
    }
}
