/*
 * A `div` element; besides the array form, it also accepts content as a span of objects.
 */
namespace Privobex.Web.Controls.SimpleHtml;

public class Div : Element
{
    public Div() : base("div")
    {
    }

    public Div(object content) : base("div", content)
    {
    }

    public Div(params object[] content) : base("div", content)
    {
    }

    public Div(params ReadOnlySpan<object> content) : base("div", content)
    {
    }
}
