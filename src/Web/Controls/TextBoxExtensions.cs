using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.Web.ClientResources.TalroVelCR;

namespace Privobex.Web.Controls
{
    /// <summary>
    /// Adds a native placeholder attribute plus a client-side script for the same text.
    /// </summary>
    [Undisclosed]
    public static class TextBoxExtensions
    {
        public static void SetDefaulterText(this TextBox textBox)
        {
            SetDefaulterText(textBox, "default");
        }

        /// <summary>
        /// A null or whitespace default text leaves the text box untouched; only a null text box
        /// throws.
        /// </summary>
        public static void SetDefaulterText(this TextBox textBox, string defaultText)
        {
            if (textBox == null)
                throw new ArgumentNullException("textBox");
            if (string.IsNullOrWhiteSpace(defaultText))
                return;

            textBox.Attributes["placeholder"] = defaultText;
            // The client resource and a startup script are registered at PreRender, so the plugin
            // runs once the element exists in the markup. A render delegate would never run,
            // since a single-line text box renders no children.
            textBox.PreRender += (s, e) =>
            {
                textBox.IncludeClientResourceInPage(inedojq.inedojq_defaulter);
                textBox.Page.ClientScript.RegisterStartupScript(typeof(TextBoxExtensions), textBox.ClientID, "$('#" + textBox.ClientID + "').inedojq_defaulter();", true);
            };
        }
    }
}
