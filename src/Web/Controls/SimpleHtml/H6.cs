/*
 * An `h6` element; each constructor passes "h6" and any content on to Element.
 */
namespace Privobex.Web.Controls.SimpleHtml;

public class H6 : Element
{
    public H6() : base("h6")
    {
    }

    public H6(object content) : base("h6", content)
    {
    }

    public H6(params object[] content) : base("h6", content)
    {
    }
}
