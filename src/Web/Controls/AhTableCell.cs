/*
 * Wraps a table cell element that uses a 'td' tag by default and lets subclasses choose another
 * tag, storing its column span in the 'colspan' attribute.
 */
using Privobex.Web.ClientResources;

namespace Privobex.Web.Controls;

/// <summary>
/// Represents a 'td' element
/// </summary>
public class AhTableCell : Element
{
    public AhTableCell()
        : base("td")
    {
    }
    /// <summary>
    /// Subclasses use these constructors to swap the tag, as AhTableHeaderCell does with 'th'.
    /// </summary>
    protected AhTableCell(string elementType)
        : base(elementType)
    {
    }
    public AhTableCell(object content)
        : base("td", content)
    {
    }
    public AhTableCell(params object[] content)
        : base("td", content)
    {
    }
    protected AhTableCell(string elementType, object content)
        : base(elementType, content)
    {
    }
    protected AhTableCell(string elementType, params object[] content)
        : base(elementType, content)
    {
    }

    public int? ColumnSpan
    {
        get => AH.ParseInt(this.Attributes["colspan"]);
        set => this.Attributes["colspan"] = value?.ToString();
    }

    /// <summary>
    /// Walks three levels up: cell, row, the row's container, then table. The result is null unless
    /// the cell is nested exactly that way.
    /// </summary>
    public AhTable ParentTable => this.Parent?.Parent?.Parent as AhTable;
}
