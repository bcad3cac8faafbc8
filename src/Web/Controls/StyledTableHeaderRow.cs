/*
 * A styled row whose content goes through ExpandToCells with a factory that builds header cells,
 * and whose child collection is typed to header cells.
 */
namespace Privobex.Web.Controls;

public class StyledTableHeaderRow : StyledTableRow
{
    public StyledTableHeaderRow()
    {
    }

    public StyledTableHeaderRow(params object[] content) : base(ExpandToCells(content, c => new StyledTableHeaderCell(c)))
    {
    }

    public StyledTableHeaderRow(object content) : base(ExpandToCells(content, c => new StyledTableHeaderCell(c)))
    {
    }

    /// <summary>
    /// Hides the base Cells accessor with one typed to header cells over the same Controls.
    /// </summary>
    public new TypedAccessor<StyledTableHeaderCell> Cells => new(this.Controls);

    /// <summary>
    /// Children are typed as header cells to match the Cells accessor.
    /// </summary>
    protected override SimpleControlCollection CreateControlCollection() => new SimpleControlCollection<StyledTableHeaderCell>(this);
}
