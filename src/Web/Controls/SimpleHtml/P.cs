/*
 * Models a p element, either empty or holding one or more content objects passed to the base
 * Element.
 */
namespace Privobex.Web.Controls.SimpleHtml;

public class P : Element
{
    public P()
        : base("p")
    {
    }

    public P(object? content)
        : base("p", content)
    {
    }

    public P(params object?[] content)
        : base("p", content)
    {
    }

    public P(params ReadOnlySpan<object?> content)
        : base("p", content)
    {
    }
}
