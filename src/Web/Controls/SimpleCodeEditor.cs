/*
 * Renders an Ace code editor as a div, an optional hidden input and an inline script, and reads
 * the edited text back on post. Nothing is written when the control is invisible. Otherwise the
 * script creates the editor on the div and applies mode, gutter, wrap, read-only and theme
 * settings. In editable mode it also keeps the hidden field in step with the editor. Posted values
 * for the control's key arrive through SetValues, which updates Text only when the editor is
 * editable.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web;
using Privobex.Web.ClientResources;

namespace Privobex.Web.Controls
{
    public class SimpleCodeEditor : SimplePageControl, ISimplePostControl, IMandatoryClientIdPolicyContainer
    {
        private bool? showLineNumbers;
        private bool? highlightActiveLine;
        private string postKey;
        private string text = string.Empty;

        public ClassCollection Classes { get; } = [];

        /// <summary>
        /// Line numbers and active-line highlighting default to the opposite of ReadOnly until set
        /// explicitly. For example, ReadOnly true with neither set renders both off.
        /// </summary>
        public bool ShowLineNumbers { get => this.showLineNumbers ?? !this.ReadOnly; set => this.showLineNumbers = value; }
        public string ID { get; set; }
        public string Mode { get; set; }
        public bool DarkMode { get; set; }
        public bool ReadOnly { get; set; }
        public bool WrapLines { get; set; }
        public bool HighlightActiveLine { get => this.highlightActiveLine ?? !this.ReadOnly; set => this.highlightActiveLine = value; }
        /// <summary>
        /// Null becomes empty, so Text never returns null, including after a post with no value.
        /// </summary>
        public string Text { get => this.text; set => this.text = value ?? string.Empty; }
        public CssUnit? Width { get; set; }
        public CssUnit? Height { get; set; }

        /// <summary>
        /// An id is always required, since ID names the div, the hidden field and the script
        /// variable.
        /// </summary>
        bool? IMandatoryClientIdPolicyContainer.IsIdRequired => true;

        string ISimplePostControl.Key
        {
            get => this.postKey;
            set => this.postKey = value;
        }

        protected override IEnumerable<ClientResource> GetClientResources()
        {
            yield return TalroVelWebCR.ace;
            yield return TalroVelWebCR.ace_dark_theme;
        }

        /// <summary>
        /// Uses the first posted value; a read-only editor ignores posts and keeps its Text.
        /// </summary>
        void ISimplePostControl.SetValues(string[] values)
        {
            if (!this.ReadOnly)
            {
                this.Text = values?.FirstOrDefault();
            }
        }

        protected override void WriteHtml(SlimHtmlTextWriter writer)
        {
            if (!this.Visible)
                return;

            writer.Write("<div id=\"" + HttpUtility.HtmlAttributeEncode(this.ID) + "\"");
            if (this.Classes.Count > 0) writer.Write(" class=\"" + HttpUtility.HtmlAttributeEncode((string)this.Classes) + "\"");
            if (this.Width != null || this.Height != null)
            {
                var style = string.Empty;
                if (this.Width != null) style += $"width:{this.Width};";
                if (this.Height != null) style += $"height:{this.Height};";
                writer.Write(" style=\"" + style + "\"");
            }
            writer.Write('>');
            // Read-only text goes, encoded, into the div itself as the editor's initial content;
            // editable text travels in the hidden field instead.
            if (this.ReadOnly)
            {
                writer.WriteEncodedText(this.Text);
            }
            writer.Write("</div>");

            if (!this.ReadOnly)
            {
                // The hidden field carries the posted value: its id is ID plus _fld and its name
                // is the post key.
                writer.Write($"<input id=\"{HttpUtility.HtmlAttributeEncode(this.ID + "_fld")}\" name=\"{HttpUtility.HtmlAttributeEncode(this.postKey)}\" type=\"hidden\" value=\"");
                writer.Write(HttpUtility.HtmlAttributeEncode(this.text));
                writer.Write("\" />");
            }

            writer.Write("<script type=\"text/javascript\">");

            // ID becomes part of a script variable name, so it must form a valid identifier; the
            // encoding only escapes string characters.
            writer.Write($"var {HttpUtility.JavaScriptStringEncode(this.ID)}_editor = ace.edit('{HttpUtility.JavaScriptStringEncode(this.ID)}');");
            if (!string.IsNullOrWhiteSpace(this.Mode))
            {
                writer.Write(HttpUtility.JavaScriptStringEncode(this.ID) + "_editor.getSession().setMode('ace/mode/" + HttpUtility.JavaScriptStringEncode(this.Mode) + "');");
            }
            writer.Write(HttpUtility.JavaScriptStringEncode(this.ID) + "_editor.setShowPrintMargin(false);");
            // Booleans are written with invariant ToString and lowercased, giving the script
            // literals true and false.
            writer.Write(HttpUtility.JavaScriptStringEncode(this.ID) + "_editor.setReadOnly(" + this.ReadOnly.ToString(CultureInfo.InvariantCulture).ToLowerInvariant() + ");");
            writer.Write(HttpUtility.JavaScriptStringEncode(this.ID) + "_editor.renderer.setShowGutter(" + this.ShowLineNumbers.ToString(CultureInfo.InvariantCulture).ToLowerInvariant() + ");");
            writer.Write(HttpUtility.JavaScriptStringEncode(this.ID) + "_editor.setHighlightActiveLine(" + this.HighlightActiveLine.ToString(CultureInfo.InvariantCulture).ToLowerInvariant() + ");");
            writer.Write(HttpUtility.JavaScriptStringEncode(this.ID) + "_editor.session.setUseWrapMode(" + this.WrapLines.ToString(CultureInfo.InvariantCulture).ToLowerInvariant() + ");");
            if (this.DarkMode)
            {
                writer.Write(HttpUtility.JavaScriptStringEncode(this.ID) + "_editor.setTheme(\"ace/theme/tomorrow_night_eighties\");");
            }
            if (!this.ReadOnly)
            {
                // Loads the editor from the hidden field, then copies every change back into it,
                // so the submitted form carries the edited text.
                writer.Write(HttpUtility.JavaScriptStringEncode(this.ID) + "_editor.getSession().setValue(document.getElementById('" + HttpUtility.JavaScriptStringEncode(this.ID + "_fld") + "').value);");
                writer.Write(HttpUtility.JavaScriptStringEncode(this.ID) + "_editor.getSession().on('change', function () {");
                writer.Write($"  document.getElementById('{HttpUtility.JavaScriptStringEncode(this.ID + "_fld")}').value = {HttpUtility.JavaScriptStringEncode(this.ID)}_editor.getSession().getValue();");
                writer.Write("});");
            }

            writer.Write("</script>");
        }
    }
}
