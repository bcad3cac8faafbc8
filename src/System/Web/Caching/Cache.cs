namespace System.Web.Caching
{
    /// <summary>
    /// The process-wide cache of the earlier System.Web shim, over System.Runtime.Caching.
    /// </summary>
    public sealed class Cache : System.Runtime.Caching.MemoryCache
    {
        public Cache(string name)
            : base(name)
        {
        }
    }
}
