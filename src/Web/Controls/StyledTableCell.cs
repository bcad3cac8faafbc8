/*
 * A Td that public code creates as a data cell; the internal constructors let subclasses supply a
 * different element name.
 */
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls;

public class StyledTableCell : Td
{
    public StyledTableCell()
    {
    }

    public StyledTableCell(params object[] content) : base(content)
    {
    }

    public StyledTableCell(object content) : base(content)
    {
    }

    /// <summary>
    /// Used by the header cell to pass "th" instead of the default cell element.
    /// </summary>
    internal StyledTableCell(string elementType) : base(elementType)
    {
    }

    internal StyledTableCell(string elementType, params object[] content) : base(elementType, content)
    {
    }

    internal StyledTableCell(string elementType, object content) : base(elementType, content)
    {
    }
}
