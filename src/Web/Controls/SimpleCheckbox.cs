/*
 * Obsolete checkbox input that keeps its checked state in its HTML attributes and, when Text is
 * set, writes a label element around the input.
 */
using System;

namespace Privobex.Web.Controls
{
    [Obsolete("Use AhCheckboxInput", true)]
    public sealed class SimpleCheckBox : AhInputBase
    {
        public SimpleCheckBox() : base("checkbox")
        {
            // The submitted value is fixed, and SetValue counts only this exact string as checked.
            this.Attributes["value"] = "checked";
        }

        public bool Checked
        {
            get => this.Attributes["checked"] == "checked";
            // Unchecking stores null in the attribute rather than "false", so the getter then
            // reads false.
            set => this.Attributes["checked"] = value ? "checked" : null;
        }
        public string Text { get; set; }
        public AttributeCollection LabelAttributes { get; } = new AttributeCollection();
        public AttributeCollection InputAttributes => this.Attributes;

        protected override void SetValue(string value) => this.Checked = value == "checked";

        protected override void WriteHtml(SlimHtmlTextWriter writer)
        {
            if (!this.Visible)
                return;

            if (!string.IsNullOrEmpty(this.Text))
            {
                writer.WriteStartTag("label");
                // The label gets a for attribute from the input's name only when the caller set no
                // for of their own.
                if (!string.IsNullOrEmpty(this.Attributes["name"]) && string.IsNullOrEmpty(this.LabelAttributes["for"]))
                {
                    writer.WriteAttribute("for", this.Attributes["name"]);
                }
                writer.WriteAttributes(this.LabelAttributes);
            }

            // Because the label's end tag is written after this call, the input ends up nested
            // inside the label.
            base.WriteHtml(writer);

            if (!string.IsNullOrEmpty(this.Text))
                writer.WriteEndTag();
        }
    }
}
