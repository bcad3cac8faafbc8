/*
 * HTTP methods as single-bit flags that combine with bitwise OR.
 */
using System;

namespace Privobex.Web.DP
{
    [Flags]
    public enum ApiHttpMethod
    {
        /// <summary>
        /// Zero, so HasFlag(All) is true for every value.
        /// </summary>
        All = 0,
        Delete = 1 << 0,
        Get = 1 << 1,
        Head = 1 << 2,
        Options = 1 << 3,
        Post = 1 << 4,
        Put = 1 << 5,
        Trace = 1 << 6
    }
}
