using System;

namespace Privobex.Serialization
{
    /// <summary>
    /// Represents a property name and value as it is serialized for use in object-specific persistence when
    /// implementing ISlimSerializable.
    /// </summary>
    public readonly struct SlimSerializedProperty
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SlimSerializedProperty"/> structure.
        /// </summary>
        /// <param name="name">Name of the property as it is appears in source code.</param>
        /// <param name="value">Value of the property.</param>
        /// <param name="expectedType">Expected type of the property.</param>
        public SlimSerializedProperty(string name, object value, Type expectedType = null)
        {
            // A readonly struct, so these values are fixed once built; a default instance has a
            // null name, value and expected type.
            this.Name = name;
            this.Value = value;
            // Defaults to null when omitted, meaning no expected type is supplied alongside the
            // value.
            this.ExpectedType = expectedType;
        }

        /// <summary>
        /// Gets the name of the property as it is appears in source code.
        /// </summary>
        public string Name { get; }
        /// <summary>
        /// Gets the value of the property.
        /// </summary>
        public object Value { get; }
        /// <summary>
        /// Gets expected type of the property.
        /// </summary>
        public Type ExpectedType { get; }
    }
}
