/*
 * Abstract composite control holding an optional description and a typed collection of form
 * fields, which concrete sets render in their own layouts.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.Design;

namespace Privobex.Web.Controls.FormFields
{
    public abstract class FormFieldSet : CompositeControl
    {
        protected FormFieldSet()
        {
            this.FormFields = new ControlCollection<FormField>(this);
        }

        public FormFieldSetDescription Description { get; set; }
        public ControlCollection<FormField> FormFields { get; private set; }
    }
}
