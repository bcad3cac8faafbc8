using Privobex.Web.Controls;

namespace Privobex.Web.DP
{
    /// <summary>
    /// Contains a Knockout.js binding expression. This is a syntatic helper struct for methods
    /// and properties that contain Knockout.js binding expressions, which require an exception
    /// from escaped HTML.
    /// </summary>
    public struct KoBindingExpression<T>
    {
        private T literalValue;
        private string bindingExpression;

        /// <summary>
        /// A non-blank binding expression takes precedence. Otherwise the literal value is
        /// formatted.
        /// </summary>
        public static implicit operator string(KoBindingExpression<T> value)
        {
            return value.ToString();
        }

        /// <summary>
        /// A string is kept as raw script and is not encoded, unlike the non-generic struct. This
        /// matters most when T is string.
        /// </summary>
        public static implicit operator KoBindingExpression<T>(string value)
        {
            return new KoBindingExpression<T> { bindingExpression = value };
        }


        public static implicit operator T(KoBindingExpression<T> value)
        {
            return value.literalValue;
        }

        /// <summary>
        /// A value of T is stored as a literal, so a string passed as a T becomes an encoded
        /// JavaScript string instead of an expression.
        /// </summary>
        public static implicit operator KoBindingExpression<T>(T value)
        {
            return new KoBindingExpression<T> { literalValue = value };
        }

        public override string ToString()
        {
            if (!string.IsNullOrWhiteSpace(this.bindingExpression))
                return this.bindingExpression;

            return KoBindingExpression.Format(this.literalValue);
        }
    }
}
