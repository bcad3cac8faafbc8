/*
 * An `img` element with no child controls, whose Src and Alt map to attributes.
 */
namespace Privobex.Web.Controls.SimpleHtml;

public class Img : Element
{
    public Img() : base("img")
    {
        // Alt starts as an empty string rather than absent, so the attribute is set even without
        // descriptive text.
        this.Alt = string.Empty;
    }
    public Img(string src) : this(src, string.Empty)
    {
    }
    public Img(string src, string alt) : this()
    {
        this.Src = src;
        // A null alt is turned into an empty string, keeping the attribute set.
        this.Alt = alt ?? string.Empty;
    }

    public string Src
    {
        get => this.Attributes["src"];
        set => this.Attributes["src"] = value;
    }
    public string Alt
    {
        get => this.Attributes["alt"];
        set => this.Attributes["alt"] = value;
    }

    /// <summary>
    /// Images take no children, so the shared empty collection is used.
    /// </summary>
    protected sealed override SimpleControlCollection CreateControlCollection() => SimpleControlCollection.NoControls;
}
