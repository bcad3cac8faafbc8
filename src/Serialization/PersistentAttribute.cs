using System;

namespace Privobex.Serialization
{
    /// <summary>
    /// <para>Specifies that this property should be persisted when serialized using the SlimSerializer.</para>
    /// <para>By default, the entire object graph will be persisted using Json.NET. However, a custom
    /// serializer my be specified by using the <see cref="CustomSerializer"/> property. In this case,
    /// the type used for this property must contain a static method with the <see cref="SlimDeserializeMethodAttribute"/>
    /// to deserialize the data.</para>
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class PersistentAttribute : SlimSerializableAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PersistentAttribute"/> class.
        /// </summary>
        public PersistentAttribute()
        {
        }

        /// <summary>
        /// Gets or sets a value indicating whether this property should be encrypted when serialized.
        /// When specified, the property should be at lease read-write to allow for encryption and 
        /// decryption separate from the object being persisted.
        /// </summary>
        public bool Encrypted
        {
            // Defaults to false, so a property is stored unencrypted unless this is set explicitly
            // in the attribute usage.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the type of the custom serializer class.
        /// </summary>
        public Type CustomSerializer
        {
            // Null means no custom serializer is named; the attribute itself does not check that
            // the type has a usable deserialize method.
            get;
            set;
        }
    }
    /// <summary>
    /// Specifies old type names from which a type can be persisted.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true, Inherited = false)]
    public sealed class PersistFromAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the PersistFromAttribute class.
        /// </summary>
        /// <param name="typeName">The original name of the type as a string.</param>
        public PersistFromAttribute(string typeName)
        {
            // The name is stored as given, with no check for null, empty or duplicates; several of
            // these may be applied to one type.
            this.OriginalTypeName = typeName;
        }

        /// <summary>
        /// Gets the original name of the type as a string.
        /// </summary>
        public string OriginalTypeName { get; }
    }
    /// <summary>
    /// <para>Specifies the static method used to deserialize data when custom persistence is specified.</para>
    /// <para>Applied to the type to be deserialized (in the case of direct object serialization) or to any
    /// one of the properties defining the values of the object (when used with the <see cref="PersistentAttribute"/>).</para>
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false, Inherited = true)]
    public sealed class SlimDeserializeMethodAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SlimDeserializeMethodAttribute"/> class.
        /// </summary>
        /// <param name="methodName">Name of the deserialization method.</param>
        public SlimDeserializeMethodAttribute(string methodName)
        {
            // Only the name is kept, so a misspelled or missing method cannot be detected here and
            // only shows up when the method is looked up by name.
            this.MethodName = methodName;
        }

        /// <summary>
        /// Gets the name of the deserialization method.
        /// </summary>
        public string MethodName { get; }
    }
}
