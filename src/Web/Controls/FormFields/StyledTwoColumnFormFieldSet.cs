/*
 * Renders a field set as a one-row table. The left cell holds the description's encoded heading
 * and raw HTML, and the right cell holds each field in FormFields.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Privobex.Web.Controls.FormFields
{
    public class StyledTwoColumnFormFieldSet : FormFieldSet
    {
        public StyledTwoColumnFormFieldSet()
        {
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // A hidden set writes nothing.
            if (!this.Visible)
                return;

            writer.WriteLine("<table id=\"{0}\" class=\"twocol-form-field-set\" cellspacing=\"0\" cellpadding=\"0\" border=\"0\">", this.ClientID);
            writer.WriteLine("  <tr>");
            writer.WriteLine("    <td class=\"description\">");
            // The heading div is written only when a description with a non-empty heading exists.
            if (this.Description != null && !string.IsNullOrEmpty(this.Description.Heading))
                writer.WriteLine("      <div class=\"heading\">{0}</div>", HttpUtility.HtmlEncode(this.Description.Heading));
            writer.WriteLine("      <div class=\"contents\">");
            // With no Description the null-conditional yields null, so only a line break is
            // written and the contents div stays empty.
            writer.WriteLine(this.Description?.Html);
            writer.WriteLine("      </div>");

            writer.WriteLine("    </td>");
            writer.WriteLine("    <td class=\"form-fields\">");
            foreach (FormField field in this.FormFields)
                field.RenderControl(writer);
            writer.WriteLine("    </td>");
            writer.WriteLine("  </tr>");
            writer.WriteLine("</table>");
        }
    }
}
