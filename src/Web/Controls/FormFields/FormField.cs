/*
 * Abstract base control for one form field, carrying its label text.
 */
using System.Web.UI;

namespace Privobex.Web.Controls.FormFields
{
    public abstract class FormField : Control
    {
        protected FormField()
        {
        }

        public string LabelText { get; set; }
    }
}
