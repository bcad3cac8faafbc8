/*
 * Appends one binding to an element's data-bind attribute, keeping any bindings already present.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Web.UI;
using Privobex.Data;
using Privobex.Web.Controls;

namespace Privobex.Web.DP
{
    /// <summary>
    /// Represents a data-bind= HTML attribute containing a Knockout.js binding expression.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class KoBindAttribute : ElementAttribute
    {
        public KoBindAttribute(string name, object value): base(name, value)
        {
        }

        /// <summary>
        /// A name-only binding renders as just the name, with no colon.
        /// </summary>
        public KoBindAttribute(string name): base(name, null)
        {
        }

        protected internal override void SetOnAccessor(IAttributeAccessor attributeSource)
        {
            var existing = attributeSource.GetAttribute("data-bind");
            // A string value is taken as expression text. Any other value is formatted, so a null
            // value gives no expression.
            var bindingExpression = this.Value as string ?? KoBindingExpression.Format(this.Value);

            var sb = new StringBuilder();
            // Example: an existing "text: name" plus visible with true becomes "text: name,
            // visible: true".
            if (!String.IsNullOrWhiteSpace(existing))
                sb.Append(existing + ", ");

            sb.Append(this.Name);
            // When the expression is blank, only the binding name is written.
            if (!String.IsNullOrWhiteSpace(bindingExpression))
                sb.Append(": " + bindingExpression);

            attributeSource.SetAttribute("data-bind", sb.ToString());
        }
    }
}
