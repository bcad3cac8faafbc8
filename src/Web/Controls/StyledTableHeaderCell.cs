/*
 * A styled cell that always renders as `th` by passing that name to the internal base
 * constructors.
 */
namespace Privobex.Web.Controls;

public class StyledTableHeaderCell : StyledTableCell
{
    public StyledTableHeaderCell()
        : base("th")
    {
    }

    public StyledTableHeaderCell(params object[] content) : base("th", content)
    {
    }

    public StyledTableHeaderCell(object content) : base("th", content)
    {
    }
}
