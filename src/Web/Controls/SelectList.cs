/*
 * Holds a select element enhanced with the select2 client plugin, and the option elements it
 * holds. Selection is tracked as one SelectedValue: a post takes the first submitted value, and
 * before rendering the value is copied onto the items' Selected flags. Items render in optgroups
 * by their OptionGroup, and AutoPostBack makes the client raise a change event, which
 * ProcessEventAsync forwards to SelectedValueChangedAsync.
 */
namespace Privobex.Web.Controls;

using System.ComponentModel;
using Privobex.Web.ClientResources;

/// <summary>
/// EditorBrowsable Never hides the class from editor completion lists.
/// </summary>
[Undisclosed]
[EditorBrowsable(EditorBrowsableState.Never)]
public class SelectList : Element, ISimplePostControl, ISimpleEventProcessor, IMandatoryClientIdPolicyContainer
{
    public List<SelectListItem> Items { get; } = [];

    public SelectList() : base("select")
    {
    }

    public SelectList(IEnumerable<SelectListItem> items) : this()
    {
        if (items != null)
            this.Items.AddRange(items);
    }
    /// <summary>
    /// The cast makes this call the IEnumerable overload; without it, the call would resolve to
    /// this same params constructor.
    /// </summary>
    public SelectList(params SelectListItem[] items) : this((IEnumerable<SelectListItem>)items)
    {
    }

    public Func<Task> SelectedValueChangedAsync { get; set; }
    public virtual bool AutoPostBack { get; set; }
    public string SelectedValue { get; set; }
    string ISimplePostControl.Key
    {
        get => this.Attributes["name"];
        set => this.Attributes["name"] = value;
    }
    /// <summary>
    /// The client script selects the element by ID.
    /// </summary>
    bool? IMandatoryClientIdPolicyContainer.IsIdRequired => true;

    /// <summary>
    /// Only the first posted value is kept; null or empty input gives null.
    /// </summary>
    void ISimplePostControl.SetValues(string[] value) => this.SelectedValue = value?.FirstOrDefault();

    Task ISimpleEventProcessor.ProcessEventAsync(string eventName, string eventArgument)
    {
        if (eventName != "change")
            throw new NotImplementedException();

        return this.SelectedValueChangedAsync != null
            ? this.SelectedValueChangedAsync()
            : Task.CompletedTask;
    }

    protected override IEnumerable<ClientResource> GetClientResources() => [TalroVelCR.select2];
    protected internal override Task BeforeWriteHtmlAsync()
    {
        // An empty SelectedValue leaves each item's own Selected flag as it is; otherwise exactly
        // the items whose Value equals it are selected, e.g. "2" selects item "2" and clears the
        // others.
        if (this.Items.Count > 0 && !string.IsNullOrEmpty(this.SelectedValue))
        {
            foreach (var item in this.Items)
            {
                item.Selected = item.Value == this.SelectedValue;
            }
        }
        return base.BeforeWriteHtmlAsync();
    }
    protected override void WriteHtml(SlimHtmlTextWriter writer)
    {
        if (!this.Visible)
            return;

        base.WriteHtml(writer);

        writer.Write("<script type=\"text/javascript\">");

        writer.Write("$('#" + this.ID + "').select2()");

        if (this.AutoPostBack)
        {
            writer.Write(".on('change', function(){ AhValidation.TriggerPostBack(this, false,'change'); })");
        }

        writer.Write(";");

        writer.Write("</script>");
    }
    protected override void WriteInnerHtml(SlimHtmlTextWriter writer)
    {
        // Groups appear in order of first occurrence; items with a null or whitespace group are
        // written without an optgroup.
        foreach (var group in this.Items.GroupBy(c => c.OptionGroup))
        {
            if (!string.IsNullOrWhiteSpace(group.Key))
            {
                writer.WriteStartTag("optgroup");
                writer.WriteAttribute("label", group.Key);
            }

            foreach (var item in group)
                ((ISimpleControl)item).WriteHtml(writer);

            if (!string.IsNullOrWhiteSpace(group.Key))
                writer.WriteEndTag();//</optgroup>
        }
    }
}

/// <summary>
/// One option element: Value and Selected are stored as attributes, and Text is written as encoded
/// inner text.
/// </summary>
public sealed class SelectListItem : Element
{
    public SelectListItem(string text) : base("option")
    {
        this.Text = text;
    }
    public SelectListItem(string text, string value) : this(text)
    {
        this.Value = value;
    }
    public SelectListItem(string text, string value, bool selected) : this(text, value)
    {
        this.Selected = selected;
    }
    public SelectListItem(string text, string value, bool selected, string optionGroup) : this(text, value, selected)
    {
        this.OptionGroup = optionGroup;
    }

    public bool Selected
    {
        get => this.Attributes["selected"] == "selected";
        // Setting false stores null in place of "selected".
        set => this.Attributes["selected"] = value ? "selected" : null;
    }

    public string Text { get; set; }

    public string Value
    {
        get => this.Attributes["value"];
        set => this.Attributes["value"] = value;
    }

    public string OptionGroup { get; set; }

    protected override void WriteInnerHtml(SlimHtmlTextWriter writer) => writer.WriteEncodedText(this.Text);
}
