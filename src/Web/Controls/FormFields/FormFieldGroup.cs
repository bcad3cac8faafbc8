/*
 * Container control that renders its children inside a "form-field-group" div and exposes them
 * through a collection typed to form field sets.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.Design;

namespace Privobex.Web.Controls.FormFields
{
    public class FormFieldGroup : Control
    {
        public FormFieldGroup()
        {
            this.FormFieldSets = new ControlCollection<FormFieldSet>(this);
        }

        public ControlCollection<FormFieldSet> FormFieldSets { get; private set; }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<div class=\"form-field-group\">");
            // base.Render writes the child controls between the opening and closing div.
            base.Render(writer);
            writer.Write("</div>");
        }
    }
}
