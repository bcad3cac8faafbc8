/*
 * Sets whether calls go to the proxy's own execution path (true, the parameterless default) or run
 * directly on the wrapped object (false).
 */
using System;

namespace Privobex.Proxies
{
    /// <summary>
    /// Defines whether a class or method should be proxied.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public sealed class ShouldProxyExecuteAttribute : Attribute
    {
        public ShouldProxyExecuteAttribute()
        {
            this.ForceProxyExecution = true;
        }
        public ShouldProxyExecuteAttribute(bool forceProxyExecution)
        {
            this.ForceProxyExecution = forceProxyExecution;
        }

        public bool ForceProxyExecution { get; private set; }
    }
}
