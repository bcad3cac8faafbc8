/*
 * Renders a checkbox input, optionally wrapped in a label whose encoded text follows the box, and
 * turns posted form values into its checked state. The post processor clears Checked, and a posted
 * value of "checked" that reaches SetValue sets it again.
 */
using System.Collections.Specialized;
using System.CodeDom.Compiler;
#nullable enable
namespace Privobex.Web.Controls;
public sealed class AhCheckboxInput : AhInputBase, ISimplePostProcessor
{
    public AttributeCollection LabelAttributes { get; } = [];

    /// <summary>
    /// The value attribute is fixed to "checked", so a ticked box posts exactly the string that
    /// SetValue compares against.
    /// </summary>
    public AhCheckboxInput() : base("checkbox") => this.Attributes["value"] = "checked";
    public AhCheckboxInput(string? labelText) : this() => this.LabelText = labelText;

    public bool Checked
    {
        get => this.Attributes["checked"] == "checked";
        set => this.Attributes["checked"] = value ? "checked" : null;
    }

    public string? LabelText { get; set; }

    void ISimplePostProcessor.ProcessPost(NameValueCollection form) => this.Checked = false; // unchecked fields are not posted, so uncheck it by default

    protected override void SetValue(string? value) => this.Checked = value == "checked";

    protected override void WriteHtml(SlimHtmlTextWriter writer)
    {
        if (!this.Visible)
            return;

        // The label opens before the input and closes after the text, so it wraps the box and
        // clicking the text toggles it.
        if (!string.IsNullOrEmpty(this.LabelText))
        {
            writer.WriteStartTag("label");
            writer.WriteAttributes(this.LabelAttributes);
        }

        base.WriteHtml(writer);

        if (!string.IsNullOrEmpty(this.LabelText))
        {
            writer.WriteEncodedText(this.LabelText);
            writer.WriteEndTag();
        }
    }
}
