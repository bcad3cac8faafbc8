using System;

namespace Privobex.Extensibility
{
    /// <summary>
    /// Marks an assembly as requiring another extension assembly (such as TalroVel.dll) for the specified minimum version.
    /// This attribute can be used with versions up to 16.n.n.n, versions after 16.n.n.n require use of Privobex.ExtensionPackaging.FeatureLevelAttribute.
    /// </summary>
    [Serializable]
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class, AllowMultiple = false)]
    public sealed class RequiredVersionAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the RequiredVersionAttribute class.
        /// </summary>
        /// <param name="minimumVersion">Minimum required version of the assembly being depended on.</param>
        public RequiredVersionAttribute(string minimumVersion)
        {
            // Throws for null or for a string that does not parse as a version, so a bad value
            // fails when the attribute is read, not when the assembly is built.
            this.MinimumVersion = new Version(minimumVersion);
        }

        /// <summary>
        /// Gets minimum required version of the assembly being depended on.
        /// </summary>
        public Version MinimumVersion { get; }
    }
}
