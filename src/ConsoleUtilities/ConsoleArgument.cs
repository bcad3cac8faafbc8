using System;

namespace Privobex.ConsoleUtilities
{
    /// <summary>
    /// Typed console argument; the type argument is what the base reports as the argument type, and
    /// a given default is stored as its string form.
    /// </summary>
    [CLSCompliant(false)]
    public sealed class ConsoleArgument<T> : ConsoleArgument
        where T : IConvertible
    {
        public ConsoleArgument(string name, string description)
            : base(name, description, null)
        {
        }
        /// <summary>
        /// A null reference default throws here, since ToString is called on it before the base
        /// runs.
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
