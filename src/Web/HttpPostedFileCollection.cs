/*
 * Wraps a fixed array of posted files as a read-only list that can be indexed by position or by
 * field name.
 */
using System.Collections;
using System.Collections.Generic;

namespace Privobex.Web
{
    public sealed class HttpPostedFileCollection : IReadOnlyList<AhHttpPostedFile>
    {
        private readonly AhHttpPostedFile[] files;

        /// <summary>
        /// Starts from an empty array, so Count is 0 and enumeration yields nothing.
        /// </summary>
        internal HttpPostedFileCollection() : this(new AhHttpPostedFile[0])
        {
        }
        internal HttpPostedFileCollection(AhHttpPostedFile[] files)
        {
            this.files = files;
        }

        public AhHttpPostedFile this[int index] => this.files[index];
        public AhHttpPostedFile this[string name]
        {
            get
            {
                // A linear search returns the first file whose Name matches by ordinal,
                // case-sensitive comparison; later files with the same name cannot be reached by
                // name, and no match gives null.
                foreach (var file in this.files)
                {
                    if (file.Name == name)
                        return file;
                }

                return null;
            }
        }

        public int Count => this.files.Length;

        public IEnumerator<AhHttpPostedFile> GetEnumerator() => ((IEnumerable<AhHttpPostedFile>)this.files).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
    }
}
