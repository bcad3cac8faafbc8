/*
 * Ordered list of cookies to send with the response, matched by exact, case-sensitive name.
 * HttpResponse reads it when the response starts.
 */
using System.Collections.Generic;
using System.Linq;

namespace System.Web
{
    public sealed class HttpResponseCookieCollection : ICollection<HttpCookie>
    {
        private readonly List<HttpCookie> cookies = new List<HttpCookie>();

        /// <summary>
        /// Returns the first cookie with that name, or null. Add does not check for duplicates, so
        /// several cookies can share a name.
        /// </summary>
        public HttpCookie this[string name] => this.cookies.FirstOrDefault(c => c.Name == name);
        public int Count => this.cookies.Count;
        bool ICollection<HttpCookie>.IsReadOnly => false;

        public void Add(HttpCookie item) => this.cookies.Add(item);
        public void Clear() => this.cookies.Clear();
        public bool Contains(string name) => this.cookies.Any(c => c.Name == name);
        public bool Contains(HttpCookie item) => this.Contains(item.Name);
        void ICollection<HttpCookie>.CopyTo(HttpCookie[] array, int arrayIndex) => this.cookies.CopyTo(array, arrayIndex);
        public IEnumerator<HttpCookie> GetEnumerator() => this.cookies.GetEnumerator();
        /// <summary>
        /// Removes every cookie with that name. The item overloads also match by name only, not by
        /// reference.
        /// </summary>
        public bool Remove(string name) => this.cookies.RemoveAll(c => c.Name == name) > 0;
        public bool Remove(HttpCookie item) => this.Remove(item.Name);
        Collections.IEnumerator Collections.IEnumerable.GetEnumerator() => this.GetEnumerator();
    }
}
