/*
 * Renders a checkbox and its label inside a toggle-button wrapper and keeps its checked state in
 * the checked attribute. A post first clears the state; it becomes true again only if the
 * submitted value is "checked", which is the value attribute the constructor fixes.
 */
using System.Collections.Specialized;
using Privobex.Web.ClientResources;

namespace Privobex.Web.Controls;

public sealed class AhToggleButtonInput : AhInputBase, ISimplePostProcessor, IMandatoryClientIdPolicyContainer
{
    public AhToggleButtonInput(string labelText) : base("checkbox")
    {
        // Whitespace-only text is rejected as well as null.
        if (string.IsNullOrWhiteSpace(labelText))
            throw new ArgumentNullException(nameof(labelText));

        this.LabelText = labelText;

        // Fixes the submitted value, so SetValue can recognise a checked box by this exact string.
        this.Attributes["value"] = "checked";
    }

    /// <summary>
    /// The label's for attribute points at the ID, so an ID must be rendered.
    /// </summary>
    bool? IMandatoryClientIdPolicyContainer.IsIdRequired => true;

    public bool Checked
    {
        get => this.Attributes["checked"] == "checked";
        set => this.Attributes["checked"] = value ? "checked" : null;
    }

    public string LabelText { get; set; }
    public string DescriptionText { get; set; }

    /// <summary>
    /// A browser sends nothing for an unchecked box, so the state is cleared here; only SetValue
    /// with "checked" turns it back on.
    /// </summary>
    void ISimplePostProcessor.ProcessPost(NameValueCollection form) => this.Checked = false;

    public AttributeCollection LabelAttributes { get; } = new();

    protected override void SetValue(string value) => this.Checked = value == "checked";

    protected override void WriteHtml(SlimHtmlTextWriter writer)
    {
        if (!this.Visible)
            return;

        writer.WriteStartTag("div");
        writer.WriteAttribute("class", "ah-toggle-button");

        base.WriteHtml(writer);

        writer.WriteStartTag("label");
        writer.WriteAttributes(this.LabelAttributes);
        writer.WriteAttribute("for", this.ID);

        // With a description, the label text becomes an h3 heading followed by a description span;
        // without one, it is plain text.
        if (!string.IsNullOrWhiteSpace(this.DescriptionText))
        {
            writer.WriteStartTag("h3");
            writer.WriteEncodedText(this.LabelText);
            writer.WriteEndTag();
            writer.WriteStartTag("span");
            writer.WriteAttribute("class", "description");
            writer.WriteEncodedText(this.DescriptionText);
            writer.WriteEndTag();
        }
        else
        {
            writer.WriteEncodedText(this.LabelText);
        }

        writer.WriteEndTag();// </label>
        writer.WriteEndTag();// </div>
    }
}
