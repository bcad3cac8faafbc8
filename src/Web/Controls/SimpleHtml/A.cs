/*
 * An `a` element whose Href and Target read and write the "href" and "target" entries of
 * Attributes, so they stay in step with direct attribute edits.
 */
namespace Privobex.Web.Controls.SimpleHtml;

public class A : Element
{
    public A() : base("a")
    {
    }

    /// <summary>
    /// Sets InnerText as well as any content passed to the base constructor.
    /// </summary>
    public A(string href, string text) : base("a")
    {
        this.Href = href;
        this.InnerText = text;
    }

    public A(string href, string text, object content) : base("a", content)
    {
        this.Href = href;
        this.InnerText = text;
    }

    public A(string href, string text, params object[] content) : base("a", content)
    {
        this.Href = href;
        this.InnerText = text;
    }

    public A(object content) : base("a", content)
    {
    }

    public A(params object[] content) : base("a", content)
    {
    }

    public string Href
    {
        get => this.Attributes["href"];
        set => this.Attributes["href"] = value;
    }

    public string Target
    {
        get => this.Attributes["target"];
        set => this.Attributes["target"] = value;
    }
}
