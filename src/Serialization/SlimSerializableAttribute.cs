using System;

namespace Privobex.Serialization
{
    /// <summary>
    /// Signals that a class or property should be persisted by SlimSerializer.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class SlimSerializableAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SlimSerializableAttribute"/> class.
        /// </summary>
        public SlimSerializableAttribute()
        {
        }
    }
}
