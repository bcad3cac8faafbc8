/*
 * Models a table cell. The internal constructors take the tag name so that Th can reuse this class
 * to render th.
 */
namespace Privobex.Web.Controls.SimpleHtml;

public class Td : Element
{
    public Td()
        : this("td")
    {
    }

    public Td(object? content)
        : this("td", content)
    {
    }

    public Td(params object?[] content)
        : this("td", content)
    {
    }

    public int? ColumnSpan
    {
        // Stored as colspan attribute text and parsed back on read, so setting 2 writes "2".
        get => AH.ParseInt(this.Attributes["colspan"]);
        set => this.Attributes["colspan"] = value?.ToString();
    }

    internal Td(string elementType)
        : base(elementType)
    {
    }

    internal Td(string elementType, object? content)
        : base(elementType, content)
    {
    }

    internal Td(string elementType, params object?[] content)
        : base(elementType, content)
    {
    }
}
