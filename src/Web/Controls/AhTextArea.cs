/*
 * A multi-line text area whose value is held in a field and written as encoded inner text rather
 * than as an attribute. Validation settings are exposed through ISimpleValidatorEx. It takes the
 * first posted value, has no child controls, and renders with writer formatting turned off.
 * SetValue and ValidateAsync are virtual, so subclasses can change how posted text is stored and
 * checked.
 */
using System.CodeDom.Compiler;
using System.Security;
using Privobex.Web.ClientResources;
using Privobex.Web.Security;

namespace Privobex.Web.Controls;

public class AhTextArea : Element, ISimpleValidatorEx, ISimplePostControl
{
    private string? currentValue;

    public AhTextArea()
        : base("textarea")
    {
    }

    public string Placeholder
    {
        get => this.Attributes["placeholder"] ?? string.Empty;
        set => this.Attributes["placeholder"] = value;
    }
    public bool ReadOnly
    {
        get => this.Attributes["readonly"] == "readonly";
        set => this.Attributes["readonly"] = value ? "readonly" : null;
    }
    public bool Disabled
    {
        get => !string.IsNullOrEmpty(this.Attributes["disabled"]);
        set => this.Attributes["disabled"] = value ? "disabled" : null;
    }
    public int? Rows
    {
        get => AH.ParseInt(this.Attributes["rows"]);
        // Null, zero or a negative count removes the rows attribute: for example, Rows = 0 writes
        // nothing, and Rows = 5 writes "5".
        set => this.Attributes["rows"] = value > 0 ? value.ToString() : null;
    }
    public string Value
    {
        get => this.currentValue ?? string.Empty;
        set => this.currentValue = value;
    }

    public string? FieldName { get; set; }
    public bool Required { get; set; }
    public ValidationType Type { get; set; }
    public string? Pattern { get; set; }
    public int? MaxLength
    {
        get => AH.ParseInt(this.Attributes["maxLength"]);
        set => this.Attributes["maxLength"] = value?.ToString();
    }
    public bool ServerValidateIfNullOrEmpty { get; set; }
    public Func<string, Task<ValidationResults>>? ServerValidateAsync { get; set; }
    public Func<string, ValidationResults>? ServerValidate { get; set; }
    public string? ValueValidationMessage { get; set; }

    string? ISimplePostControl.Key
    {
        get => this.Attributes["name"];
        set => this.Attributes["name"] = value;
    }
    /// <summary>
    /// A null or empty array sets the value to null, which then reads back as an empty string.
    /// </summary>
    void ISimplePostControl.SetValues(string?[]? values) => this.SetValue(values?.FirstOrDefault());

    /// <summary>
    /// The element's only content comes from WriteInnerHtml, so child controls are not offered.
    /// </summary>
    protected override SimpleControlCollection CreateControlCollection() => SimpleControlCollection.NoControls;
    protected virtual void SetValue(string? value) => this.Value = value;

    protected override void WriteHtml(SlimHtmlTextWriter writer)
    {
        this.EnsureAhValidatorAttribute();

        // Any indentation or line break the writer adds between the tags would become part of the
        // text area's content. Formatting is therefore disabled for this element, and the caller's
        // setting is put back afterwards.
        var originalDisableFormatting = writer.DisableFormatting;
        writer.DisableFormatting = true;
        base.WriteHtml(writer);
        writer.DisableFormatting = originalDisableFormatting;
    }
    protected override void WriteInnerHtml(SlimHtmlTextWriter writer)
    {
        // The text is encoded, so markup in the value shows up literally inside the text area.
        writer.WriteEncodedText(this.Value);
    }

    Task<ValidationResults> ISimpleValidator.ValidateAsync() => this.ValidateAsync();
    protected virtual Task<ValidationResults> ValidateAsync() => this.DoValidateAsync();
}
