using System;

namespace Privobex
{
    /// <summary>
    /// Defines a friendly string value for an enumeration field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public sealed class EnumTextAttribute : Attribute
    {
        /// <summary>
        /// A null text is accepted and read back by DescriptiveEnum as empty text.
        /// </summary>
        public EnumTextAttribute(string text)
        {
            this.Text = text;
        }

        public string Text { get; private set; }
    }
}
