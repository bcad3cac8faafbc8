/*
 * Builds an HTML table through chained calls that each return the derived table type T. Rows are
 * appended at the end, and the cell methods add to whichever row is currently last, so a row must
 * be added before any cell. LastRow and LastCell read the end of the table and feed EditLastCell,
 * which lets a caller adjust the cell just added.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using WC=System.Web.UI.WebControls;

namespace Privobex.Web.Controls
{
    [Undisclosed]
    public class StyledTableBase<T> : Table
        where T : StyledTableBase<T>
    {
        public StyledTableBase()
        {
        }

        /// <summary>
        /// Returns null when there are no rows or when the last row has no cells.
        /// </summary>
        public TableCell LastCell
        {
            get
            {
                var lastRow = this.LastRow;
                if (lastRow != null && lastRow.Cells.Count > 0)
                    return lastRow.Cells[lastRow.Cells.Count - 1];
                else
                    return null;
            }
        }
        public TableRow LastRow
        {
            get
            {
                if (this.Rows.Count > 0)
                    return this.Rows[this.Rows.Count - 1];
                else
                    return null;
            }
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            // The base method is not called, so only the class name and the id are written as
            // attributes here.
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "styled-table");

            if (!string.IsNullOrEmpty(this.ClientID))
                writer.AddAttribute(HtmlTextWriterAttribute.Id, this.ClientID);
        }
        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
        }

        public T AddHeaderRow()
        {
            this.Rows.Add(new TableHeaderRow());
            // Casting through object lets this convert to T. The cast throws InvalidCastException
            // when the runtime type is not T.
            return (T)(object)this;
        }
        public T AddHeaderCell(string cellText)
        {
            return this.AddHeaderCell(new HtmlEncodedLiteral(cellText));
        }
        /// <summary>
        /// Adds to the last row whatever its kind, so calling this after AddRow puts a header cell
        /// inside a data row.
        /// </summary>
        public T AddHeaderCell(params Control[] contents)
        {
            if (this.Rows.Count == 0)
                throw new System.InvalidOperationException("There are no rows.");

            this.Rows[this.Rows.Count - 1].Cells.Add(NewTableCell(true, contents));

            return (T)(object)this;
        }

        public T AddRow()
        {
            this.Rows.Add(new TableRow());
            return (T)(object)this;
        }
        public T AddCell(string cellText)
        {
            return this.AddCell(new HtmlEncodedLiteral(cellText));
        }
        public T AddCell(params Control[] contents)
        {
            if (this.Rows.Count == 0)
                throw new System.InvalidOperationException("No Rows.");

            this.Rows[this.Rows.Count - 1].Cells.Add(NewTableCell(false, contents));

            return (T)(object)this;
        }

        public T EditLastCell(Action<TableCell> editLastCellMethod)
        {
            if (editLastCellMethod == null)
                throw new ArgumentNullException("editLastCellMethod");

            // LastCell may be null here, so the callback must handle a null cell.
            editLastCellMethod(this.LastCell);
            return (T)(object)this;
        }

        public static TableCell NewTableCell(params Control[] contents)
        {
            return NewTableCell(false, contents);
        }
        public static TableCell NewTableCell(bool header, params Control[] contents)
        {
            // The header flag picks a header cell instead of a data cell.
            var ret = (header) ? new TableHeaderCell() : new TableCell();

            ret.Controls.Add(contents);

            return ret;
        }
    }
}
