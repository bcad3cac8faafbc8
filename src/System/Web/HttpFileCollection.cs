/*
 * Read-only view of uploaded form files. It wraps each native form file in a new HttpPostedFile on
 * every access. The shared Empty instance has no request, so its Count is zero, its indexers
 * return null and enumeration yields nothing. HttpRequest hands out Empty when the body is not
 * form content.
 */
using System.Collections;
using System.Collections.Generic;
using Microsoft.AspNetCore.Http;

namespace System.Web
{
#nullable enable
    public sealed class HttpFileCollection : IReadOnlyList<HttpPostedFile>
    {
        public static readonly HttpFileCollection Empty = new HttpFileCollection();
        
        private readonly Microsoft.AspNetCore.Http.HttpRequest? request;

        private HttpFileCollection()
        {
        }
        internal HttpFileCollection(Microsoft.AspNetCore.Http.HttpRequest? request) => this.request = request;

        public int Count => this.request?.Form.Files.Count ?? 0;

        public HttpPostedFile? this[string name]
        {
            get
            {
                var f = this.request?.Form.Files[name];
                // f can be non-null only when request is non-null, so request is always set when
                // this dereference runs.
                return f == null ? null : new HttpPostedFile(f, this.request!.HttpContext.Response);
            }
        }
        
        public HttpPostedFile? this[int index]
        {
            get
            {
                var f = this.request?.Form.Files[index];
                return f == null ? null : new HttpPostedFile(f, this.request!.HttpContext.Response);
            }
        }

        public IEnumerator<HttpPostedFile> GetEnumerator()
        {
            if (this.request == null) yield break;
            foreach (var f in this.request.Form.Files) yield return new HttpPostedFile(f, this.request.HttpContext.Response);
        }
        
        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
    }
}
