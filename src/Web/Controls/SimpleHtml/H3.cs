/*
 * An `h3` element; each constructor passes "h3" and any content on to Element.
 */
namespace Privobex.Web.Controls.SimpleHtml;

public class H3 : Element
{
    public H3() : base("h3")
    {
    }

    public H3(object content) : base("h3", content)
    {
    }

    public H3(params object[] content) : base("h3", content)
    {
    }
}
