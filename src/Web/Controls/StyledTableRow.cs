/*
 * A Tr whose content goes through ExpandToCells with a factory that builds StyledTableCell, and
 * whose children are typed to styled cells.
 */
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls;

public class StyledTableRow : Tr
{
    public StyledTableRow()
    {
    }

    public StyledTableRow(params object[] content) : base(ExpandToCells(content, c => new StyledTableCell(c)))
    {
    }

    public StyledTableRow(object content) : base(ExpandToCells(content, c => new StyledTableCell(c)))
    {
    }

    public TypedAccessor<StyledTableCell> Cells => new(this.Controls);

    /// <summary>
    /// Children are typed as styled cells to match the Cells accessor.
    /// </summary>
    protected override SimpleControlCollection CreateControlCollection() => new SimpleControlCollection<StyledTableCell>(this);
}
