/*
 * Carries script expression text for bindings and formats .NET values as script literals.
 * Assigning a plain string encodes it as a quoted literal. Format, used by bindings and
 * components, picks the form by the value's type: numbers, booleans, enums, quoted strings, or
 * JSON for other reference types.
 */
using System;
using System.Globalization;
using System.Web;
using Privobex.Data;
using Privobex.Web.Controls;

namespace Privobex.Web.DP
{
    /// <summary>
    /// Contains a Knockout.js binding expression. This is a syntatic helper struct for methods
    /// and properties that contain Knockout.js binding expressions, which require an exception
    /// from escaped HTML.
    /// </summary>
    public readonly struct KoBindingExpression
    {
        /// <summary>
        /// Holds finished script text, either an expression or an encoded literal. The default
        /// struct holds null.
        /// </summary>
        private readonly string bindingExpression;

        public KoBindingExpression(string bindingExpression)
        {
            this.bindingExpression = bindingExpression;
        }

        public static implicit operator string(KoBindingExpression value)
        {
            return value.bindingExpression;
        }
        public static implicit operator KoBindingExpression(string value)
        {
            // Example: "abc" becomes "\"abc\"", and null becomes "\"\"". To pass an expression
            // instead, use the constructor.
            return new KoBindingExpression(HttpUtility.JavaScriptStringEncode(value ?? "", true));
        }

        public override string ToString()
        {
            return this.bindingExpression;
        }

        /// <summary>
        /// Returns null for null input, which lets callers leave out a binding's expression.
        /// </summary>
        public static string Format(object val)
        {
            if (val == null)
                return null;
            // An existing expression is returned as it stands, with no further encoding.
            if (val is KoBindingExpression)
                return ((KoBindingExpression)val).bindingExpression;

            var type = val.GetType();
            var underlyingType = Nullable.GetUnderlyingType(type);
            if (underlyingType != null)
                type = underlyingType;

            // Numbers are written in the invariant culture, so the decimal separator is always a
            // point.
            if (type == typeof(int) || type == typeof(long) || type == typeof(Single) || type == typeof(decimal) || type == typeof(double)
                || type == typeof(short) || type == typeof(byte) || type == typeof(sbyte) || type == typeof(ushort) || type == typeof(uint) || type == typeof(ulong))
            {
                return ((IFormattable)val).ToString(null, CultureInfo.InvariantCulture);
            }
            else if (type == typeof(bool) || type == typeof(YNIndicator))
            {
                // A YNIndicator is converted to bool first, so both types render as "true" or
                // "false".
                if ((val is YNIndicator yn ? (bool)yn : (bool)val) == false)
                    return "false";
                else
                    return "true";
            }
            else if (type.IsEnum)
            {
                // Writes the enum as its integer. The unboxing cast needs the enum's underlying
                // type to be int.
                return ((int)val).ToString();
            }
            else if (type == typeof(String) || val.GetType().IsValueType)
            {
                // Strings and the remaining value types, such as DateTime, are written as their
                // ToString text, quoted and encoded.
                return HttpUtility.JavaScriptStringEncode(val?.ToString() ?? "", true);
            }
            else
            {
                // Any other reference type, such as a list or a model object, is written as JSON.
                return TalroVel.Util.JavaScript.ToJson(val);
            }
        }
    }
}
