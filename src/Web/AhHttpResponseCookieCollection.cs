/*
 * Holds the cookies to send with a response in insertion order; AhHttpResponse applies them to the
 * native response just before the headers are sent.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;

namespace Privobex.Web
{
    public sealed class AhHttpResponseCookieCollection : ICollection<AhHttpCookie>
    {
        private readonly List<AhHttpCookie> cookies = [];

        /// <summary>
        /// Names match ordinally and case-sensitively, and the first match is returned, since Add
        /// allows duplicate names.
        /// </summary>
        public AhHttpCookie this[string name] => this.cookies.FirstOrDefault(c => c.Name == name);
        public int Count => this.cookies.Count;
        bool ICollection<AhHttpCookie>.IsReadOnly => false;

        public void Add(AhHttpCookie item) => this.cookies.Add(item);
        public void Clear() => this.cookies.Clear();
        public  bool Contains(string name) => this.cookies.Any(c => c.Name == name);
        /// <summary>
        /// Contains and Remove by item compare names only, so Remove(item) also removes every other
        /// cookie with that name.
        /// </summary>
        public bool Contains(AhHttpCookie item) => Contains(item.Name);
        void ICollection<AhHttpCookie>.CopyTo(AhHttpCookie[] array, int arrayIndex) => this.cookies.CopyTo(array, arrayIndex);
        public IEnumerator<AhHttpCookie> GetEnumerator() => this.cookies.GetEnumerator();
        public  bool Remove(string name) => this.cookies.RemoveAll(c => c.Name == name) > 0;
        public bool Remove(AhHttpCookie item) => Remove(item.Name);
        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
    }
}
