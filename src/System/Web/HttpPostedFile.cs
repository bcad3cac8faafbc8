/*
 * Wraps one uploaded form file, exposing its name, content type and size and letting code read or
 * save its contents.
 */
using System.IO;
using Microsoft.AspNetCore.Http;

namespace System.Web
{
#nullable enable
    public sealed class HttpPostedFile
    {
        private readonly IFormFile file;
        private readonly Microsoft.AspNetCore.Http.HttpResponse response;

        internal HttpPostedFile(IFormFile file, Microsoft.AspNetCore.Http.HttpResponse response)
        {
            this.file = file;
            this.response = response;
        }

        public string FileName => this.file.FileName;
        public string ContentType => this.file.ContentType;
        public long ContentLength => this.file.Length;

        /// <summary>
        /// Each access opens a new read stream and registers it with the response for disposal at
        /// the end of the request, so callers need not dispose it.
        /// </summary>
        public Stream InputStream
        {
            get
            {
                var stream = this.file.OpenReadStream();
                this.response.RegisterForDispose(stream);
                return stream;
            }
        }
        
        public void SaveAs(string fileName)
        {
            using var s = this.file.OpenReadStream();
            using var f = System.IO.File.Create(fileName);
            s.CopyTo(f);
        }
    }
}
