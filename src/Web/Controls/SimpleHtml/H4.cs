/*
 * An `h4` element; each constructor passes "h4" and any content on to Element.
 */
namespace Privobex.Web.Controls.SimpleHtml;

public class H4 : Element
{
    public H4() : base("h4")
    {
    }

    public H4(object content) : base("h4", content)
    {
    }

    public H4(params object[] content) : base("h4", content)
    {
    }
}
