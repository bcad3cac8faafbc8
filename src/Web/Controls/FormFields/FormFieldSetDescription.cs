/*
 * Childless control carrying a heading and an HTML description, with Text giving an encoded view
 * of Html.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Privobex.Web.Controls.FormFields
{
    public class FormFieldSetDescription : Control, ITextControl
    {
        public FormFieldSetDescription()
        {
        }

        public string Heading { get; set; }

        protected override ControlCollection CreateControlCollection()
        {
            // EmptyControlCollection makes the control refuse child controls, so its content lives
            // only in Heading and Html.
            return new EmptyControlCollection(this);
        }

        public string Text
        {
            get
            {
                return HttpUtility.HtmlDecode(this.Html);
            }
            set
            {
                // Setting Text to "a<b" stores Html as "a&lt;b"; reading Text decodes it back.
                this.Html = HttpUtility.HtmlEncode(value);
            }
        }

        public string Html { get; set; }
    }
}
