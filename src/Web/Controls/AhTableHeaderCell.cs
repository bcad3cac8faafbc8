/*
 * Renders a header cell whose optional order-by key marks it as sortable. At render time it
 * compares that key with the request's orderBy and descending query values to flag the column the
 * table is currently sorted by.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Privobex.Web.ClientResources;

namespace Privobex.Web.Controls;

/// <summary>
/// Represents a 'th' element
/// </summary>
public class AhTableHeaderCell : AhTableCell
{
    public AhTableHeaderCell()
        : base("th")
    {
    }
    public AhTableHeaderCell(object content)
        : base("th", content)
    {
    }
    public AhTableHeaderCell(params object[] content)
        : base("th", content)
    {
    }

    public string OrderByKey
    {
        get => this.Attributes["data-orderby"];
        set
        {
            this.Attributes["data-orderby"] = value;

            // A null or empty key removes the 'orderable' class, so clearing the key also clears
            // the sortable look.
            if (!string.IsNullOrEmpty(value))
            {
                this.Classes.Add("orderable");
            }
            else
            {
                this.Classes.Remove("orderable");
            }
        }
    }

    protected internal override Task BeforeWriteHtmlAsync()
    {
        if (!string.IsNullOrEmpty(this.OrderByKey))
        {
            var currentSortKey = this.Page?.Context?.Request?.QueryString["orderBy"];
            // Only the text 'true', in any casing, counts as descending. A missing or other value
            // means ascending.
            var isDescending = string.Equals(this.Page?.Context?.Request?.QueryString["descending"], bool.TrueString, StringComparison.OrdinalIgnoreCase);

            // The key match ignores case. With ?orderBy=name&descending=True and key 'Name', the
            // cell gets class 'desc' and data-desc='true'.
            if (!string.IsNullOrWhiteSpace(currentSortKey) && currentSortKey.Equals(this.OrderByKey, StringComparison.OrdinalIgnoreCase))
            {
                this.Classes.Add(isDescending ? "desc" : "asc");
                this.Attributes.Add("data-desc", isDescending.ToString().ToLowerInvariant());
            }
        }

        return base.BeforeWriteHtmlAsync();
    }
}
