/*
 * Renders a field set as an HTML fieldset with an optional legend and description, followed by
 * each field in FormFields.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Privobex.Web.Controls.FormFields
{
    public class StyledFormFieldSet : FormFieldSet
    {
        public StyledFormFieldSet()
        {
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // A hidden set writes nothing at all.
            if (!this.Visible)
                return;

            string cssClass = "formFieldGroup";
            // Only a set that is the last child of its parent gets the extra class: with three
            // siblings, index 2 of count 3 matches.
            if (this.Parent.Controls.IndexOf(this) == this.Parent.Controls.Count - 1)
                cssClass += " formFieldGroupLast";

            writer.WriteLine("<fieldset id=\"{1}\" class=\"{0}\">", cssClass, this.ClientID);

            if (this.Description != null && !string.IsNullOrEmpty(this.Description.Heading))
            {
                writer.WriteLine("<legend>{0}</legend>", HttpUtility.HtmlEncode(this.Description.Heading));
                // Description.Html is written unchanged, while the heading above it is encoded.
                writer.WriteLine("<div class=\"heading\">{0}</div>", this.Description.Html);
            }

            writer.WriteLine("  <div class=\"formFields\">");
            // Fields are written in the order of the FormFields collection.
            foreach(FormField c in this.FormFields)
                c.RenderControl(writer);
            writer.WriteLine("  </div>");
            writer.WriteLine("</fieldset>");
        }
    }
}
