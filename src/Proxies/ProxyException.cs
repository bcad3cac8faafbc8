/*
 * Reports a local field access whose named base type or field cannot be found; the protected
 * constructor lets the exception be deserialized.
 */
using System;
using System.Runtime.Serialization;

namespace Privobex.Proxies
{
    /// <summary>
    /// Generic Proxy Exception.
    /// </summary>
    [Serializable]
    public class ProxyException : Exception 
    {
        public ProxyException() { }
        public ProxyException(string message) : base(message)  { }
        public ProxyException(string message, Exception inner) : base(message, inner) { }
        protected ProxyException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
