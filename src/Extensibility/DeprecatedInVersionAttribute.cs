using System;
using System.ComponentModel;

namespace Privobex.Extensibility
{
    /// <summary>
    /// Marks an API as deprecated in a certain version.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class, AllowMultiple = false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Serializable]
    public sealed class DeprecatedInVersionAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeprecatedInVersionAttribute"/> class.
        /// </summary>
        /// <param name="version">The version that deprecated the API.</param>
        public DeprecatedInVersionAttribute(string version)
        {
            this.DeprecatedVersion = new Version(version);
        }

        /// <summary>
        /// Gets the version that deprecated the API.
        /// </summary>
        public Version DeprecatedVersion { get; }
        /// <summary>
        /// Gets or sets a value indicating whether a build error should occur if the API is used.
        /// </summary>
        public bool ErrorIfUsed { get; set; }
        /// <summary>
        /// Gets or sets a message to show as an explanation for the deprecation.
        /// </summary>
        public string Message { get; set; }
    }
}
