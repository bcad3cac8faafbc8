/*
 * Renders a list of linked entries. PickList is a ul with the item-pick-list class whose child
 * collection holds PickListItem objects. Each item writes an anchor that contains a heading from
 * Title and a paragraph from Description.
 */
namespace Privobex.Web.Controls.Layout;

public class PickListItem : SimpleHtml.Li
{
    public string? Href
    {
        get;
        set;
    }

    public string? Description
    {
        get;
        set;
    }

    public string? IconUrl
    {
        get;
        set;
    }

    public bool NavigateParent
    {
        get;
        set;
    }

    public PickListItem(string href, string title, string description)
    {
        this.Href = href;
        this.Title = title;
        this.Description = description;
    }

    /// <summary>
    /// Writes the anchor directly and never calls the base method, so child controls of the item
    /// are not rendered. Title supplies both the title attribute and the h3 text.
    /// </summary>
    protected override void WriteInnerHtml(SlimHtmlTextWriter writer)
    {
        writer.WriteStartTag("a");
        writer.WriteAttribute("href", this.Href);
        writer.WriteAttribute("title", this.Title);

        // _top opens the link in the top-level browsing context.
        if (this.NavigateParent)
        {
            writer.WriteAttribute("target", "_top");
        }

        writer.WriteStartTag("h3");
        writer.WriteEncodedText(this.Title);
        writer.WriteEndTag();

        writer.WriteStartTag("p");
        writer.WriteEncodedText(this.Description);
        writer.WriteEndTag();

        writer.WriteEndTag();
    }
}

public class PickList : SimpleHtml.Ul
{
    public PickList()
    {
        this.Classes.Insert(0, "item-pick-list");
    }

    public PickList(IEnumerable<PickListItem> listItems)
        : base(listItems)
    {
        this.Classes.Insert(0, "item-pick-list");
    }

    public TypedAccessor<PickListItem> Items => new TypedAccessor<PickListItem>(this.Controls);

    protected override SimpleControlCollection CreateControlCollection()
    {
        return new SimpleControlCollection<PickListItem>(this);
    }
}
