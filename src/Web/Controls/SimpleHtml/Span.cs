/*
 * Models a span element, either empty or wrapping the given content.
 */
namespace Privobex.Web.Controls.SimpleHtml;

public class Span : Element
{
    public Span()
        : base("span")
    {
    }

    public Span(object? content)
        : base("span", content)
    {
    }

    public Span(params object?[] content)
        : base("span", content)
    {
    }
}
