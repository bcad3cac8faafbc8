using System;
using System.Web;
using System.Web.UI;

namespace Privobex.Web.Controls.SimpleHtml
{
    /// <summary>
    /// An attribute name paired with any value; a null value becomes an empty string.
    /// </summary>
    public class ElementAttribute
    {
        public ElementAttribute(string name, object value)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");

            this.Name = name;
            this.Value = value;
        }

        public string Name { get; }
        public object Value { get; }

        /// <summary>
        /// ToString is used on the value, so formatting follows the current culture.
        /// </summary>
        protected internal virtual void SetOnAccessor(IAttributeAccessor attributeSource)
        {
            attributeSource.SetAttribute(this.Name, this.Value?.ToString() ?? string.Empty);
        }

        public override string ToString()
        {
            // The value is attribute-encoded, but the name is written as given.
            return string.Format("{0}=\"{1}\"", this.Name, HttpUtility.HtmlAttributeEncode((this.Value ?? string.Empty).ToString()));
        }
    }
}
