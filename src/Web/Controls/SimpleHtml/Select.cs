using System.Diagnostics.CodeAnalysis;

namespace Privobex.Web.Controls.SimpleHtml;

/// <summary>
/// Dropdown that posts back one selected value and takes part in field validation.
/// </summary>
public class Select : Element, ISimplePostControl, ISimpleValidatorEx, ISimpleValidator
{
    public Select() : base("select")
    {
        // The id is required so the posted value and validation can be tied back to this control.
        this.IsIdRequired = true;
    }

    public Select(object content) : base("select", content)
    {
        this.IsIdRequired = true;
    }

    public Select(params object[] content) : base("select", content)
    {
        this.IsIdRequired = true;
    }

    public Select(params ReadOnlySpan<object> content) : base("select", content)
    {
        this.IsIdRequired = true;
    }

    /// <summary>
    /// Declared non-null for callers although it may hold null until set or posted.
    /// </summary>
    [NotNull]
    public string? SelectedValue { get; set; }

    /// <summary>
    /// Allows multiple items to be selected for form submission.
    /// </summary>
    public bool AllowMultiple
    {
        get => this.Attributes["multiple"] == "true";
        // Null removes the attribute; only the exact string "true" reads back as multiple.
        set => this.Attributes["multiple"] = value ? "true" : null;
    }

    /// <summary>
    /// Gets all items in the list. Options can be created by implicitly casting from a string.
    /// </summary>
    public TypedAccessor<Option> Items => new TypedAccessor<Option>(this.Controls);

    #region Validation

    /// <summary>
    /// The name of the field for validation purposes.
    /// </summary>
    public string? FieldName { get; set; }
    /// <summary>
    /// Whether this field is required, but will not trigger the invalid appearance of the control when naively validated.<br/>
    /// This is useful for things like map dialogs can save data without required fields.
    /// </summary>
    public bool Required { get; set; }
    /// <summary>
    /// Gets or sets the type of validation used to determine if the value is valid. The default is ValidationType.None.
    /// </summary>
    public ValidationType Type { get; set; }
    /// <summary>
    /// Gets or sets the regular expression the value of this field must follow in order to be considered valid.
    /// </summary>
    public string? Pattern { get; set; }
    /// <summary>
    /// Gets or sets the maximum number of characters the value of this field can contain.
    /// </summary>
    public int? MaxLength
    {
        get => AH.ParseInt(this.Attributes["maxLength"]);
        set => this.Attributes["maxLength"] = value?.ToString();
    }
    /// <summary>
    /// Gets or sets whether the server-side validations should still be run, even if the value is null or empty string.
    /// </summary>
    public bool ServerValidateIfNullOrEmpty { get; set; }
    /// <summary>
    /// Gets or sets an asynchronous validation function used by this field.
    /// </summary>
    public Func<string?, Task<ValidationResults>>? ServerValidateAsync { get; set; }
    /// <summary>
    /// Gets or sets a validation function used by this field.
    /// </summary>
    public Func<string?, ValidationResults>? ServerValidate { get; set; }
    /// <summary>
    /// Gets or sets a message to be displayed when naive validation succeeds, but server-side validation fails.<br/>
    /// This is useful in providing more specific error messages.
    /// </summary>
    public string? ValueValidationMessage { get; set; }

    /// <summary>
    /// Validation checks the selected value, and a select is never reported as disabled.
    /// </summary>
    string? ISimpleValidatorEx.Value => this.SelectedValue;
    bool ISimpleValidatorEx.Disabled => false;
    #endregion

    string? ISimplePostControl.Key
    {
        get => this.Attributes["name"];
        set => this.Attributes["name"] = value;
    }

    protected override SimpleControlCollection CreateControlCollection() => new SimpleControlCollection<Option>(this);

    protected override void WriteHtml(SlimHtmlTextWriter writer)
    {
        // Hidden selects write nothing, including no validator attribute.
        if (!this.Visible)
        {
            return;
        }

        this.EnsureAhValidatorAttribute();

        base.WriteHtml(writer);
    }

    protected override void WriteInnerHtml(SlimHtmlTextWriter writer)
    {
        // Options are grouped by OptGroup in order of first appearance; options with no group are
        // written bare, without an optgroup wrapper. For example, groups A, null, A produce one
        // "A" optgroup holding both A options, then the ungrouped ones.
        foreach (var group in this.Items.GroupBy(o => o.OptGroup))
        {
            if (!string.IsNullOrEmpty(group.Key))
            {
                writer.WriteStartTag("optgroup");
                writer.WriteAttribute("label", group.Key);
            }
            foreach (var item in group)
            {
                item.WriteHtml(writer, this.SelectedValue);
            }
            if (!string.IsNullOrEmpty(group.Key))
            {
                writer.WriteEndTag();
            }
        }
    }

    /// <summary>
    /// Only the first posted value is kept, even when multiple selection is allowed; null or empty
    /// input sets null.
    /// </summary>
    void ISimplePostControl.SetValues(string[]? values)
    {
        this.SelectedValue = values?.FirstOrDefault()!;
    }

    #region ISimpleValidator

    Task<ValidationResults> ISimpleValidator.ValidateAsync() => this.ValidateAsync();

    protected virtual Task<ValidationResults> ValidateAsync() => this.DoValidateAsync();

    #endregion
}
