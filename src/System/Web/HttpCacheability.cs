/*
 * HTTP cacheability settings numbered from 1.
 */
namespace System.Web
{
    public enum HttpCacheability
    {
        NoCache = 1,
        Private = 2,
        Server = 3,
        /// <summary>
        /// Equal to Server, so the two values cannot be told apart.
        /// </summary>
        ServerAndNoCache = 3,
        Public = 4,
        ServerAndPrivate = 5
    }
}
