/*
 * An `li` element; each constructor passes "li" and any content on to Element.
 */
namespace Privobex.Web.Controls.SimpleHtml;

public class Li : Element
{
    public Li() : base("li")
    {
    }

    public Li(object content) : base("li", content)
    {
    }

    public Li(params object[] content) : base("li", content)
    {
    }
}
