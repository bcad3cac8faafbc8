/*
 * Models a tbody element, either empty or holding the given content.
 */
namespace Privobex.Web.Controls.SimpleHtml;

public class Tbody : Element
{
    public Tbody() : base("tbody")
    {
    }

    public Tbody(object? content) : base("tbody", content)
    {
    }

    public Tbody(params object?[] content) : base("tbody", content)
    {
    }
}
