/*
 * Describes a command-line argument by name, description and default text. The generic subclass
 * ties it to an IConvertible type, which ArgumentType reports through the abstract GetArgumentType
 * hook.
 */
using System;

namespace Privobex.ConsoleUtilities
{
    /// <summary>
    /// A named command-line argument with a description and an optional default value.
    /// </summary>
    public abstract class ConsoleArgument
    {
        protected ConsoleArgument(string name, string description, string defaultValue)
        {
            this.Name = name;
            this.Description = description;
            this.DefaultValue = defaultValue;
        }

        public string Name { get; }
        public string Description { get; }
        public string DefaultValue { get; }
        public Type ArgumentType => this.GetArgumentType();

        protected abstract Type GetArgumentType();
    }

    [CLSCompliant(false)]
    public sealed class ConsoleArgument<T> : ConsoleArgument
        where T : IConvertible
    {
        /// <summary>
        /// No default is given, so DefaultValue stays null.
        /// </summary>
        public ConsoleArgument(string name, string description)
            : base(name, description, null)
        {
        }
        /// <summary>
        /// The default is kept only as its ToString text, so types such as double are formatted
        /// with the current culture.
        /// </summary>
        public ConsoleArgument(string name, string description, T defaultValue)
            : base(name, description, defaultValue.ToString())
        {
        }

        protected override Type GetArgumentType()
        {
            return typeof(T);
        }
    }
}
