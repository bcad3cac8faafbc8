/*
 * Wraps an InfoBox of the given type and content in a zero-margin, unpadded slim-form-field div,
 * and keeps Category in its data-category attribute.
 */
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls
{
    public sealed class SlimFormInfoBox : Div
    {
        public SlimFormInfoBox(InfoBoxType type, params object[] content)
        {
            this.Class = "slim-form-field";
            this.Style = "margin:0; padding:0";
            this.Controls.Add(new InfoBox(type, content));
        }

        public string Category
        {
            get => this.Attributes["data-category"];
            set => this.Attributes["data-category"] = value;
        }
    }
}
