using Privobex.Web.ClientResources;

namespace Privobex.Web.Controls;

/// <summary>
/// Represents a 'tr' element with one or more child table header cells
/// </summary>
public class AhTableHeaderRow : AhTableRow
{
    public AhTableHeaderRow()
    {
    }
    /// <summary>
    /// Creates a new header row with specified content. If content is a string or an ISimpleControl, then a single 'th' is created. If content is an enumerable, then one
    /// 'th' is created for each item.
    /// </summary>
    public AhTableHeaderRow(object content)
        : base(ExpandToCells(content, c => new AhTableHeaderCell(c)))
    {
    }
    /// <summary>
    /// Creates a new header row with specified content.
    /// </summary>
    public AhTableHeaderRow(params object[] content)
        : base(ExpandToCells(content, c => new AhTableHeaderCell(c)))
    {
    }

    public new TypedAccessor<AhTableHeaderCell> Cells => new(this.Controls);

    protected override SimpleControlCollection CreateControlCollection() => new SimpleControlCollection<AhTableHeaderCell>(this);

    protected override void WriteInnerHtml(SlimHtmlTextWriter writer)
    {
        // First, output the "select all/none" control, if columns are selectable; this is a bit hackish, because the header rows
        // aren't explicitly drawn, for some reason... so we have to manually add in the header control before the contained header row
        if (ParentTable?.AllowSelecting ?? false)
        {
            // This extra header cell keeps the header column count equal to the data rows, which
            // get a checkbox cell when selecting is allowed.
            ISimpleControl control = new AhTableHeaderCell(new LiteralHtml("<input type=\"checkbox\" />"));
            control.WriteHtml(writer);
        }

        // Output the rest of the contained cells
        foreach (ISimpleControl cell in this.Cells)
        {
            cell.WriteHtml(writer);
        }
    }
}
