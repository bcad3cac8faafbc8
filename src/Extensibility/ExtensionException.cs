using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Privobex.Extensibility
{
    /// <summary>
    /// Represents errors that occur during execution of Privobex extensions. This class is nonfinal to allow products specialize
    /// the class for extension types supported (ex. context specific, or product specific).
    /// </summary>
    [Serializable]
    public abstract class ExtensionException : Exception
    {
        /// <summary>
        /// Leaves the extension version, name and description null, since no assembly information
        /// is supplied.
        /// </summary>
        protected ExtensionException(string message)
            : base(message)
        {

        }
        /// <summary>
        /// Initializes a new instance of the ExtensionException class
        /// with a specified error message and a reference to the inner
        /// exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="inner">The exception that is the cause of the current exception, or a null reference if no inner exception is specified.</param>
        protected ExtensionException(string message, Exception inner)
            : base(message, inner)
        {

        }
        /// <summary>
        /// Initializes a new instance of the ExtensionException class
        /// with a specified error message and the assembly throwing this exception.
        /// </summary>
        /// <param name="assembly">The assembly throwing this exception.</param>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        protected ExtensionException(System.Reflection.Assembly assembly, string message)
            : this(assembly, message, null)
        {

        }

        /// <summary>
        /// Passes a null inner exception through the three-argument constructor, so the extension
        /// fields are filled the same way.
        /// </summary>
        protected ExtensionException(ExtensionAssemblyInfo extensionInfo, string message)
            : this(extensionInfo, message, null)
        {

        }

        /// <summary>
        /// Initializes a new instance of the ExtensionException class
        /// with a specified error message a reference to the inner
        /// exception that is the cause of this exception,
        /// and with the specified extension source name.
        /// </summary>
        /// <param name="assembly">The assembly throwing this exception.</param>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="inner">The exception that is the cause of the current exception, or a null reference if no inner exception is specified.</param>
        protected ExtensionException(System.Reflection.Assembly assembly, string message, Exception inner)
            : this(new ExtensionAssemblyInfo(assembly), message, inner)
        {

        }

        /// <summary>
        /// Copies the extension details out of extensionInfo when the exception is built;
        /// extensionInfo must not be null or this throws.
        /// </summary>
        protected ExtensionException(ExtensionAssemblyInfo extensionInfo, string message, Exception inner)
            : base(message, inner)
        {
            this.ExtensionVersion = extensionInfo.Version;
            this.ExtensionName = extensionInfo.Name;
            this.ExtensionDescription = extensionInfo.Description;
        }

        /// <summary>
        /// Reads back the three values written by GetObjectData, so the names used here and there
        /// must stay the same.
        /// </summary>
        protected ExtensionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // GetObjectData writes an empty string when the version was null, and new Version("")
            // throws, so a failed parse is swallowed and ExtensionVersion stays null.
            try
            {
                this.ExtensionVersion = new Version(info.GetString(nameof(this.ExtensionVersion)));
            }
            catch
            {
            }

            // These come back as empty strings, not null, when they were null at serialization
            // time.
            this.ExtensionName = info.GetString(nameof(this.ExtensionName));
            this.ExtensionDescription = info.GetString(nameof(this.ExtensionDescription));
        }

        /// <summary>
        /// Gets the version of the extension assembly that threw the exception.
        /// </summary>
        public Version ExtensionVersion { get; }
        /// <summary>
        /// Gets the name of the extension assembly that threw the exception.
        /// </summary>
        public string ExtensionName { get; }
        /// <summary>
        /// Gets the version description of the extension assembly that threw the exception.
        /// </summary>
        public string ExtensionDescription { get; }

        /// <summary>
        /// Base data must be written first so the serialization constructor can rebuild the
        /// Exception state before reading the extension values.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Null values are stored as empty strings, so a null version is read back as a parse
            // failure.
            info.AddValue(nameof(this.ExtensionVersion), this.ExtensionVersion?.ToString() ?? string.Empty);
            info.AddValue(nameof(this.ExtensionName), this.ExtensionName ?? string.Empty);
            info.AddValue(nameof(this.ExtensionDescription), this.ExtensionDescription ?? string.Empty);
        }
    }
}
