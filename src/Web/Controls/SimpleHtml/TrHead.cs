/*
 * A header row whose content expands into Th cells instead of Td cells, with its child collection
 * typed for Th.
 */
namespace Privobex.Web.Controls.SimpleHtml;

public class TrHead : Tr
{
    public TrHead()
    {
    }

    public TrHead(object? content)
        : base(ExpandToCells(content, c => new Th(c)))
    {
    }

    public TrHead(params object?[] content)
        : base(ExpandToCells(content, c => new Th(c)))
    {
    }

    /// <summary>
    /// Hides Tr.Cells so that callers see the cells as Th.
    /// </summary>
    public new TypedAccessor<Th> Cells => new TypedAccessor<Th>(this.Controls);

    protected override SimpleControlCollection CreateControlCollection()
    {
        return new SimpleControlCollection<Th>(this);
    }
}
