/*
 * Renders a multiple-choice `select` followed by a script that turns it into a tag picker on the
 * client. Tags supplies the options and SelectedTags marks which of them are selected. Both are
 * sets that ignore case, so "Red" and "red" count once. On a post, ProcessPost clears the
 * selection and SetValues replaces it with the posted values. The validator then fails a Required
 * control that has no selected tags.
 */
using System.Collections.Generic;
using System.Linq;
using Privobex.Web.ClientResources;

namespace Privobex.Web.Controls;

public sealed class TagTextBox2 : Element, ISimplePostControl, IMandatoryClientIdPolicyContainer, ISimpleValidator, ISimplePostProcessor
{
    public ICollection<string> Tags { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    public ICollection<string> SelectedTags { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

    public TagTextBox2()
        : base("select")
    {
        // Lets the browser post several values under the same name.
        this.Attributes["multiple"] = "true";
    }

    public TagTextBox2(IEnumerable<string> tags)
        : this()
    {
        foreach (var tag in tags)
            this.Tags.Add(tag);
    }
    public TagTextBox2(IEnumerable<string> tags, IEnumerable<string> selectedTags)
        : this(tags)
    {
        foreach (var tag in selectedTags)
            this.SelectedTags.Add(tag);
    }

    public string FieldName { get; set; }
    public bool Required { get; set; }
    public bool AllowTagCreation { get; set; }
    public string Placeholder
    {
        get => this.Attributes["placeholder"];
        set => this.Attributes["placeholder"] = value;
    }

    /// <summary>
    /// The script finds the element by its ID, so an ID must always be rendered.
    /// </summary>
    bool? IMandatoryClientIdPolicyContainer.IsIdRequired => true;

    /// <summary>
    /// Options are written directly by WriteInnerHtml rather than held as child controls.
    /// </summary>
    protected override SimpleControlCollection CreateControlCollection() => SimpleControlCollection.NoControls;

    /// <summary>
    /// The post key is the name attribute, which is the field name the browser posts under.
    /// </summary>
    string ISimplePostControl.Key
    {
        get => this.Attributes["name"];
        set => this.Attributes["name"] = value;
    }

    protected override IEnumerable<ClientResource> GetClientResources()
    {
        yield return TalroVelCR.select2v5;
    }

    protected override void WriteInnerHtml(SlimHtmlTextWriter writer)
    {
        // Known tags come first; with tag creation on, selected tags missing from Tags are
        // appended so user-made tags survive a round trip. With Tags {a, b} and SelectedTags {b,
        // c}, the options are a, b (selected) and c (selected); with tag creation off, c is not
        // rendered.
        IEnumerable<string> renderedTags = this.Tags;
        if (this.AllowTagCreation)
            renderedTags = renderedTags.Concat(this.SelectedTags.Where(st => !Tags.Contains(st)));

        foreach (var tag in renderedTags)
        {
            writer.WriteStartTag("option");
            writer.WriteAttribute("value", tag);
            if (this.SelectedTags.Contains(tag))
                writer.WriteAttribute("selected", "selected");
            writer.WriteEncodedText(tag);
            writer.WriteEndTag();
        }
    }
    protected override void WriteHtml(SlimHtmlTextWriter writer)
    {
        if (!this.Visible)
            return;

        // The rule is written as JSON in a data attribute. It is only set, never removed, when
        // Required is false.
        if (this.Required)
            this.Attributes["data-ahvalidator"] = "{\"Required\": true}";

        base.WriteHtml(writer);

        writer.Write("<script type=\"text/javascript\">");
        // The ID is inserted into the selector without escaping.
        writer.Write("$('#" + this.ID + "')");
        writer.Write(".select25({");
        // Lets the widget accept values typed by the user that are not among the options.
        if (this.AllowTagCreation)
            writer.Write("tags: true,");
        // The widget ignores the select's own placeholder attribute, so it is passed here.
        if (!string.IsNullOrEmpty(this.Placeholder))
            writer.Write("placeholder: " + System.Web.HttpUtility.JavaScriptStringEncode(this.Placeholder, true) + ",");

        writer.Write("})");
        writer.Write(";");
        writer.Write("</script>");
    }

    void ISimplePostControl.SetValues(string[] values)
    {
        // Replaces the selection rather than adding to it.
        this.SelectedTags.Clear();
        foreach (var value in values)
        {
            this.SelectedTags.Add(value);
        }
    }

    Task<ValidationResults> ISimpleValidator.ValidateAsync()
    {
        // A null FieldName yields "Field is required.".
        if (this.Required && this.SelectedTags.Count == 0)
            return Task.FromResult(new ValidationResults(false, (this.FieldName ?? "Field") + " is required."));

        return Task.FromResult(new ValidationResults(true));
    }

    void ISimplePostProcessor.ProcessPost(System.Collections.Specialized.NameValueCollection form)
    {
        // Empties the selection, so it stays empty unless posted values are applied afterwards.
        this.SelectedTags.Clear();
    }
}
