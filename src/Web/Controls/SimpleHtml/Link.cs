/*
 * Models an HTML link element whose properties read and write its rel, href, type and media
 * attributes directly.
 */
namespace Privobex.Web.Controls.SimpleHtml;

public class Link : Element
{
    public Link() : base("link") { }

    public string? Rel
    {
        get => this.Attributes["rel"];
        set => this.Attributes["rel"] = value;
    }

    public string? Href
    {
        get => this.Attributes["href"];
        set => this.Attributes["href"] = value;
    }

    public string? Type
    {
        get => this.Attributes["type"];
        set => this.Attributes["type"] = value;
    }

    public string? Media
    {
        get => this.Attributes["media"];
        set => this.Attributes["media"] = value;
    }

    /// <summary>
    /// A link element has no content, so this returns NoControls instead of a collection for child
    /// controls.
    /// </summary>
    protected override SimpleControlCollection CreateControlCollection() => SimpleControlCollection.NoControls;
}
