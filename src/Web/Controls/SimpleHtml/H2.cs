/*
 * An `h2` element; each constructor passes "h2" and any content on to Element.
 */
namespace Privobex.Web.Controls.SimpleHtml;

public class H2 : Element
{
    public H2() : base("h2")
    {
    }

    public H2(object content) : base("h2", content)
    {
    }

    public H2(params object[] content) : base("h2", content)
    {
    }
}
