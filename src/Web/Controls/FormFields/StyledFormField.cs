/*
 * Renders a form field as a div keyed by its client id, holding a label div and a contents div
 * that contains every child control.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Privobex.Web.Controls.FormFields
{
    public class StyledFormField : FormField
    {
        public StyledFormField()
        {
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<div id=\"" + this.ClientID + "\">");
            writer.WriteLine("<div class=\"label\">");
            // An empty or missing label still leaves the empty "label" div in place, so the layout
            // keeps its structure.
            if (!string.IsNullOrEmpty(this.LabelText))
                writer.WriteLine("  <label>{0}</label>", HttpUtility.HtmlEncode(this.LabelText));
            writer.WriteLine("</div>");
            writer.WriteLine("<div class=\"contents\">");

            foreach (Control c in this.Controls)
                c.RenderControl(writer);

            writer.WriteLine("</div>");
            writer.WriteLine("</div>");
        }
    }
}
