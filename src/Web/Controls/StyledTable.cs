/*
 * A Table that puts the "styled-table" class first in its class list each time it is rendered.
 */
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls;

public class StyledTable : Table
{
    public StyledTable()
    {
    }

    public StyledTable(params object[] content) : base(content)
    {
    }

    public StyledTable(object content) : base(content)
    {
    }

    protected override void WriteHtml(SlimHtmlTextWriter writer)
    {
        // Inserted at position 0 so that it comes before any classes the caller has added.
        this.Classes.Insert(0, "styled-table");
        base.WriteHtml(writer);
    }
}
