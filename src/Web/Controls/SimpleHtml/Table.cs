/*
 * Models a table element whose child collection is typed for Tr rows, which Rows exposes through a
 * typed accessor.
 */
namespace Privobex.Web.Controls.SimpleHtml;

public class Table : Element
{
    public Table() : base("table")
    {
    }

    public Table(object? content) : base("table", content)
    {
    }

    public Table(params object?[] content) : base("table", content)
    {
    }

    public Table(params ReadOnlySpan<object?> content) : base("table", content)
    {
    }

    public TypedAccessor<Tr> Rows => new TypedAccessor<Tr>(this.Controls);

    protected override SimpleControlCollection CreateControlCollection()
    {
        return new SimpleControlCollection<Tr>(this);
    }
}
