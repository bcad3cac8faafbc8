using System.Collections;
using System.Collections.Generic;

namespace Privobex.Web
{
    /// <summary>
    /// Read-only view over a fixed array, so the count and order never change after construction.
    /// </summary>
    public sealed class HttpPostedFileCollection : IReadOnlyList<HttpPostedFile>
    {
        private readonly HttpPostedFile[] files;

        internal HttpPostedFileCollection() : this(new HttpPostedFile[0])
        {
        }
        internal HttpPostedFileCollection(HttpPostedFile[] files)
        {
            this.files = files;
        }

        public HttpPostedFile this[int index] => this.files[index];
        public HttpPostedFile this[string name]
        {
            get
            {
                // Linear, case-sensitive match that returns the first file with that name; with
                // duplicate names the later files are reachable only by index.
                foreach (var file in this.files)
                {
                    if (file.Name == name)
                        return file;
                }

                // A missing name gives null rather than an exception, unlike the int indexer,
                // which throws when out of range.
                return null;
            }
        }

        public int Count => this.files.Length;

        public IEnumerator<HttpPostedFile> GetEnumerator() => ((IEnumerable<HttpPostedFile>)this.files).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
    }
}
