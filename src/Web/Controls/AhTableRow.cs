using System;
using System.Collections;
using System.Collections.Generic;
using Privobex.Web.ClientResources;

namespace Privobex.Web.Controls;

/// <summary>
/// Represents a 'tr' element with one or more child table cells
/// </summary>
public class AhTableRow : Element
{
    public AhTableRow()
        : base("tr")
    {
    }
    /// <summary>
    /// Creates a new data row with specified content. If content is a string or an ISimpleControl, then a single 'td' is created. If content is an enumerable, then one
    /// 'td' is created for each item.
    /// </summary>
    public AhTableRow(object content)
        : base("tr", ExpandToCells(content, c => new AhTableCell(c)))
    {
    }
    /// <summary>
    /// Creates a new data row with specified content.
    /// </summary>
    public AhTableRow(params object[] content)
        : base("tr", ExpandToCells(content, c => new AhTableCell(c)))
    {
    }

    public bool Selected { get; set; }

    public string DataId { get; set; }

    /// <summary>
    /// The row sits inside a section element (such as tbody) whose parent is the table, so the
    /// table is two levels up; null when the row is not attached that way.
    /// </summary>
    public AhTable ParentTable => this.Parent?.Parent as AhTable;

    public TypedAccessor<AhTableCell> Cells => new(this.Controls);

    protected override SimpleControlCollection CreateControlCollection() => new SimpleControlCollection<AhTableCell>(this);

    /// <summary>
    /// Null still yields one empty cell, an existing cell is kept as is, and nested enumerables are
    /// flattened recursively, so a list of lists gives one cell per leaf item.
    /// </summary>
    protected static IEnumerable<AhTableCell> ExpandToCells(object content, Func<object, AhTableCell> cellFactory)
    {
        if (content == null)
        {
            yield return cellFactory(null);
        }
        else if (content is AhTableCell cell)
        {
            yield return cell;
        }
        else if (content is string || content is ISimpleControl)
        {
            yield return cellFactory(content);
        }
        else if (content is IEnumerable enumerable)
        {
            foreach (var item in enumerable)
                foreach (var expanded in ExpandToCells(item, cellFactory))
                    yield return expanded;
        }
        else
        {
            yield return cellFactory(content);
        }
    }

    protected override void WriteInnerHtml(SlimHtmlTextWriter writer)
    {
        // First, output the selection checkbox for this row, if rows are selectable
        if (ParentTable?.AllowSelecting ?? false)
        {
            // The checkbox value is the row's DataId, which is what gets posted back or read as
            // the selected value for this row.
            var checkbox = new Element("input")
                {
                    IsIdRequired = true,
                    Attributes =
                        {
                            { "type", "checkbox" },
                            { "name", this.Attributes["name"] },
                            { "value", this.DataId }
                        }
                };

            // The table's selected values win over the row's own Selected flag; the flag is used
            // only when the table has no selected-value set.
            bool? isSelected = this.ParentTable?.SelectedValues?.Contains(this.DataId);
            if (isSelected ?? this.Selected)
            {
                checkbox.Attributes.Add("checked", "checked");
            }

            // The checkbox cell is written before the data cells so selection is always the first
            // column, matching the header row's select-all cell.
            ISimpleControl cell = new AhTableCell(checkbox);
            cell.WriteHtml(writer);
        }

        // Output the rest of the contained cells
        foreach (ISimpleControl cell in this.Cells)
        {
            cell.WriteHtml(writer);
        }
    }
}
