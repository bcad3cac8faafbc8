/*
 * An `h1` element; each constructor passes "h1" and any content on to Element.
 */
namespace Privobex.Web.Controls.SimpleHtml;

public class H1 : Element
{
    public H1() : base("h1")
    {
    }

    public H1(object content) : base("h1", content)
    {
    }

    public H1(params object[] content) : base("h1", content)
    {
    }
}
