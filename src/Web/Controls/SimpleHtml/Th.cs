/*
 * A Td that renders as th by passing that tag name to Td's internal constructors.
 */
namespace Privobex.Web.Controls.SimpleHtml;

public sealed class Th : Td
{
    public Th()
        : base("th")
    {
    }

    public Th(object? content)
        : base("th", content)
    {
    }

    public Th(params object?[] content)
        : base("th", content)
    {
    }
}
