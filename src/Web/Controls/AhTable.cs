/*
 * Renders an HTML table inside a div. Its paging, ordering, selecting and empty-row settings are
 * stored as data attributes, and a script calling AhTable.Init is emitted when client-side
 * behavior is needed. Rows can be placed up front in Head and Body, or fetched later. For a later
 * fetch, the client sends a JSON filter to ProcessRequestAsync, which pulls rows through
 * GetRowsAsync or the obsolete GetRows delegate. It prepends selection checkboxes when selecting
 * is allowed and writes the rows back as a JSON array of strings. Posted selections arrive through
 * SetValues or ProcessPost, both of which store them in SelectedValues.
 */
using System.Collections.Specialized;
using System.Runtime.CompilerServices;
using Privobex.Diagnostics;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;

#nullable enable

namespace Privobex.Web.Controls;

public class AhTable : Element, IMandatoryClientIdPolicyContainer, ISimplePostControl, ISimplePostProcessor, ISimpleCallbackHandler
{
    public AhTable() : base("div")
    {
        // Default page-size choices; WriteInnerHtml adds the effective page length to this list
        // before sorting and de-duplicating it, so the dropdown always offers the current length.
        this.PageLengthOptions = [50, 100, 250, 500, 1000];

        this.Head = new AhTableHead();
        this.Body = new AhTableBody();

        // Registers both sections as child controls, though WriteInnerHtml writes them itself
        // inside the table element.
        AhControls.Add(this.Controls, this.Head, this.Body);
    }
    public AhTable(AhTableHeaderRow headerRow, params AhTableRow[] bodyRows) : this()
    {
        this.Head.Rows.Add(headerRow);
        this.Body.Rows.AddRange(bodyRows);
    }
    public AhTable(AhTableHeaderRow headerRow, IEnumerable<AhTableRow> bodyRows) : this()
    {
        this.Head.Rows.Add(headerRow);
        this.Body.Rows.AddRange(bodyRows);
    }
    public AhTable(IEnumerable<AhTableRow> bodyRows) : this()
    {
        this.Body.Rows.AddRange(bodyRows);
    }
    public AhTable(params AhTableRow[] bodyRows) : this()
    {
        this.Body.Rows.AddRange(bodyRows);
    }

    public bool AllowPaging
    {
        // The getter is true only for the exact string "allow"; setting false stores null in place
        // of a value.
        get => this.Attributes["data-paging"] is "allow";
        set => this.Attributes["data-paging"] = value ? "allow" : null;
    }
    public int? PageLength
    {
        // Round-trips through the attribute text, so the value read back is whatever AH.ParseInt
        // yields for the stored string.
        get => AH.ParseInt(this.Attributes["data-pagelength"]);
        set => this.Attributes["data-pagelength"] = value?.ToString();
    }
    public List<int> PageLengthOptions { get; }
    public bool AllowOrdering
    {
        get => this.Attributes["data-ordering"] is "allow";
        set => this.Attributes["data-ordering"] = value ? "allow" : null;
    }
    public bool AllowSelecting
    {
        get => this.Attributes["data-selecting"] is "allow";
        set => this.Attributes["data-selecting"] = value ? "allow" : null;
    }
    public string? EmptyRowMessage
    {
        get => this.Attributes["data-emptyRowsMessage"];
        set => this.Attributes["data-emptyRowsMessage"] = value;
    }
    /// <summary>
    /// Consulted by GetRowsInternalAsync only when GetRowsAsync is null; it receives the filter as
    /// a tuple, and its whole result is listed before any row is yielded.
    /// </summary>
    [Obsolete("Use " + nameof(GetRowsAsync) + " instead.")]
    public Func<(int? Skip, int? Take, string? OrderBy, bool Descending), Task<IEnumerable<AhTableRow>>>? GetRows { get; set; }
    public Func<AhTableFilter, CancellationToken, IAsyncEnumerable<AhTableRow>>? GetRowsAsync { get; set; }
    public AhTableHead Head { get; }
    public AhTableBody Body { get; }
    /// <summary>
    /// When non-null, this decides every checkbox built in ProcessRequestAsync, overriding each
    /// row's own Selected flag; a non-empty array is also passed to AhTable.Init.
    /// </summary>
    public string[]? SelectedValues { get; set; }
    /// <summary>
    /// The id is required because the init script and the paging links both reference this.ID.
    /// </summary>
    bool? IMandatoryClientIdPolicyContainer.IsIdRequired => true;

    public string? Key
    {
        // Stored as the name attribute, which the generated checkboxes reuse and ProcessPost reads
        // posted values under.
        get => this.Attributes["name"];
        set => this.Attributes["name"] = value;
    }
    public int ColumnCount
    {
        // Uses the cell count of the first header row, falls back to the first body row, and
        // returns 0 when both sections are empty; each cell counts once, whatever its span.
        get
        {
            var headerRow = this.Head.Rows.FirstOrDefault();
            if (headerRow is null)
            {
                var bodyRow = this.Body.Rows.FirstOrDefault();
                return bodyRow is null ? 0 : bodyRow.Cells.Count;
            }
            else
            {
                return headerRow.Cells.Count;
            }
        }
    }
    public void AddRow(AhTableRow row) => this.Body.Rows.Add(row);
    public void AddRow(params object[] content) => this.Body.Rows.Add(new AhTableRow(content));
    public void AddHeaderRow(AhTableHeaderRow row) => this.Head.Rows.Add(row);
    public void AddHeaderRow(params object[] content) => this.Head.Rows.Add(new AhTableHeaderRow(content));
    protected override void WriteHtml(SlimHtmlTextWriter writer)
    {
        this.Classes.Add("ah-table");

        // True when ordering, paging or either row delegate is set; this marks the element with
        // data-asyncHydration=allow before its HTML is written.
        var hasAsync = this.AllowOrdering || this.AllowPaging || this.GetRowsAsync is not null || this.GetRows is not null;
        this.Attributes["data-asyncHydration"] = hasAsync ? "allow" : null;

        base.WriteHtml(writer);

        // The script is written after the element, and it runs on jQuery's document ready with
        // this id and the selection as JSON.
        if (hasAsync || this.AllowSelecting)
        {
            writer.WriteStartTag("script");
            writer.WriteAttribute("type", "text/javascript");
            writer.Write("$(document).ready(function() { ");
            writer.Write("AhTable.Init('" + this.ID + "', ");
            // An empty SelectedValues array is written as null, the same as having no selection.
            TalroVel.Util.JavaScript.WriteJson(writer, this.SelectedValues is { Length: > 0 } ? this.SelectedValues : null);
            writer.Write(");");
            writer.Write("});");
            writer.WriteEndTag();
        }
    }
    protected override void WriteInnerHtml(SlimHtmlTextWriter writer)
    {
        writer.WriteStartTag("table");
        if (this.AllowSelecting)
            writer.WriteAttribute("class", "selectable");
        ((ISimpleControl)this.Head).WriteHtml(writer);
        ((ISimpleControl)this.Body).WriteHtml(writer);
        writer.WriteEndTag();
        if (this.AllowPaging)
        {
            var pageSizeSelect = new Select { Class = "page-size" };
            // The configured length (default 50) is added before a take query value can override
            // it, and the effective length is added again. For example, PageLength null and
            // take=75 give options 50, 75, 100, 250, 500, 1000, with 75 selected.
            this.PageLengthOptions.Add(this.PageLength ?? 50);

            if (int.TryParse(AhHttpContext.Current?.Request?.QueryString["take"], out var take))
                this.PageLength = take;
            this.PageLengthOptions.Add(this.PageLength ?? 50);

            // Sorting happens before Distinct; an option is marked selected when it equals the
            // effective length, defaulting to 50.
            pageSizeSelect.Items.AddRange(
                this.PageLengthOptions
                    .OrderBy(l => l)
                    .Distinct()
                    .Select(l => new Option(l.ToString(), l.ToString(), l == (this.PageLength ?? 50)))
            );
            ((ISimpleControl)new ActionButtonContainer(
            [
                new Element("a", "« Previous") { Class = "paging previous", Attributes = { { "href", "#" + this.ID } } },
                pageSizeSelect,
                new Element("a", "Next »") { Class = "paging next", Attributes = { { "href", "#" + this.ID } } },
            ])).WriteHtml(writer);
        }
    }
    protected override IEnumerable<ClientResource> GetClientResources()
    {
        yield return TalroVelCR.ahTable;
    }

    /// <summary>
    /// Streams rows from GetRowsAsync when it is set. Otherwise it awaits the obsolete delegate, or
    /// throws when neither is set; ProcessRequestAsync catches that throw and turns it into an
    /// error row.
    /// </summary>
    private async IAsyncEnumerable<AhTableRow> GetRowsInternalAsync(AhTableFilter filter, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        if (this.GetRowsAsync is not null)
        {
            await foreach (var row in this.GetRowsAsync(filter, cancellationToken))
                yield return row;
        }
        else if (this.GetRows is not null)
        {
            var rows = await this.GetRows((filter.Skip, filter.Take, filter.OrderBy, filter.Descending));
            foreach (var row in rows.ToList())
                yield return row;
        }
        else
        {
            throw new InvalidOperationException("GetRowsAsync is not set.");
        }
    }

    /// <summary>
    /// Each row becomes the JSON string of its ToString result, so the payload is an array of
    /// strings rather than objects.
    /// </summary>
    public static string SerializeData(IEnumerable<AhTableRow> rows)
    {
        return new System.Text.Json.Nodes.JsonArray(
            rows.Select(r => System.Text.Json.Nodes.JsonValue.Create(r.ToString()))
                .ToArray()
        ).ToJsonString();
    }

    async Task ISimpleCallbackHandler.ProcessRequestAsync(AhHttpContext context, string? eventName, string? eventArgument)
    {
        // This throw is outside the try, so a wrong event name is not turned into an error row.
        if (eventName is not "ahTable")
            throw new InvalidOperationException("Expected event code ahTable.");

        try
        {
            // Missing keys cast to null, and descending is true only for a literal JSON true;
            // malformed or mistyped input throws and falls into the catch.
            var filterAndBlock = System.Text.Json.JsonSerializer.Deserialize<System.Text.Json.Nodes.JsonObject>(eventArgument!)!;
            var filter = new AhTableFilter(
                (int?)filterAndBlock["skip"],
                (int?)filterAndBlock["take"],
                (string?)filterAndBlock["orderBy"],
                (bool?)filterAndBlock["descending"] is true
            );

            // All rows are gathered first, so checkboxes are added and the response is written
            // only after the whole fetch succeeds.
            var rows = await this.GetRowsInternalAsync(filter, context.CancellationToken).ToListAsync(context.CancellationToken);
            if (this.AllowSelecting)
            {
                foreach (var row in rows)
                {
                    var checkbox = new Element("input")
                    {
                        IsIdRequired = true,
                        Attributes =
                        {
                            { "type", "checkbox" },
                            { "name", this.Attributes["name"] },
                            { "value", row.DataId }
                        }
                    };
                    // When SelectedValues is set, a row is checked only if its DataId is listed,
                    // even if its own Selected flag is true; otherwise the row's own flag is used.
                    if (this.SelectedValues is not null ? this.SelectedValues.Contains(row.DataId) : row.Selected)
                        checkbox.Attributes.Add("checked", "checked");
                    // Inserted as the first cell, so each returned row carries one more cell than
                    // the delegate supplied.
                    row.Cells.Insert(0, new AhTableCell(checkbox));
                }
            }

            context.Response.ContentType = "application/json";
            context.Response.Write(SerializeData(rows));
        }
        catch (Exception ex)
        {
            // Failures are logged and answered with one error row spanning the header's column
            // count, or 1 without a header row, so the client still receives a JSON array.
            Logger.Log(MessageLevel.Error, ex.Message, null, ex.ToString(), ex);
            context.Response.ContentType = "application/json";
            context.Response.Write(
                SerializeData(
                    new[]
                    {
                        new AhTableRow(
                            new AhTableCell(InfoBlock.Error("An error occurred while retrieving rows."))
                            {
                                ColumnSpan = this.Head?.Rows.FirstOrDefault()?.Cells.Count ?? 1
                            }
                        )
                    }
                )
            );
        }
    }
    /// <summary>
    /// Rows whose DataId is listed are marked selected, while other rows keep their current
    /// Selected flag.
    /// </summary>
    void ISimplePostControl.SetValues(string[] values)
    {
        this.SelectedValues = values;

        foreach (var row in this.Body.Rows.Where(r => r != null && values.Contains(r.DataId)))
            row.Selected = true;
    }
    void ISimplePostProcessor.ProcessPost(NameValueCollection form)
    {
        // Takes every value posted under Key; a null form or an absent field yields an empty
        // array.
        this.SelectedValues = form?.GetValues(this.Key) ?? [];
    }
}
