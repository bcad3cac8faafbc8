/*
 * A `b` element; every constructor passes "b" and any content on to Element.
 */
namespace Privobex.Web.Controls.SimpleHtml;

public class B : Element
{
    public B() : base("b")
    {
    }

    public B(object content) : base("b", content)
    {
    }

    public B(params object[] content) : base("b", content)
    {
    }
}
