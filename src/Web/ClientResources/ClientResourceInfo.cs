/*
 * Plain mutable value type with seven public fields: two flags, a timestamp, a length, two disk
 * paths and an existence flag.
 */
using System;

namespace Privobex.Web.ClientResources
{
    public struct ClientResourceInfo
    {
        public bool IsEmbedded;
        public bool IsCompressed;
        public DateTime LastModified;
        public long ContentLength;
        public string MappedDiskPath;
        public string ActualDiskPath;
        public bool Exists;
    }
}
