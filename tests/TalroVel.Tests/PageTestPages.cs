/*
 * Declares the pages and handlers that the web tests request. Attribute-routed pages are found by
 * canonical, alternate or regex URL. A hand-written PageFreeHandler2 maps /gen/ URLs to pages
 * through an exact-match dictionary and a list of conditional factories. HelloPage packs many
 * features into one page (validation, post-back, partial render, table callback, Ajax delegate,
 * modal link), and the tests address its controls by the order they are added to MainContent.
 */
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace TalroVel.Tests;

/// <summary>
/// The alternate URL answers with a permanent redirect to the canonical one, and CopyQueryString
/// keeps the query, so /pages/old?id=3 goes to /pages/hello?id=3.
/// </summary>
[CanonicalUrl("/pages/hello")]
[AlternateUrl("/pages/old", RedirectType = RedirectType.Permanent, CopyQueryString = true)]
[PageTitle("Hello")]
public sealed class HelloPage : SimplePageBase
{
    /// <summary>
    /// Static so a test can read what the Save click stored once the request completes; it stays
    /// null when validation fails because the click handler is not run.
    /// </summary>
    public static string? Saved;
    /// <summary>
    /// Required together with FieldName "Name" produces the "Name is required" message that the
    /// form test looks for.
    /// </summary>
    private readonly AhTextInput name = new() { Required = true, FieldName = "Name" };

    [QueryStringArgument(IsOptional = true)]
    public int? Id { get; set; }

    public HelloPage()
    {
        this.HeadContent.Add(new LiteralHtml("<meta name=\"page\" content=\"hello\" />"));
        this.MainContent.Add(this.name);
        this.MainContent.Add(new PostBackButtonLink("Save", () => Saved = this.name.Value));
        this.MainContent.Add(new Div("partial content") { ID = "part" });
        // The rows callback starts at Skip (0 when absent) and yields Take rows (1 when absent); a
        // request with skip 4 and take 2 gives "row 4" and "row 5".
        this.MainContent.Add(new AhTable
        {
            ID = "rows",
            GetRowsAsync = (filter, ct) => Enumerable.Range(filter.Skip ?? 0, filter.Take ?? 1).Select(i => new AhTableRow(new AhTableCell("row " + i))).ToAsyncEnumerable()
        });
        this.MainContent.Add(new AjaxDelegateRenderer(Fragment));
        // ToModalLink keeps the existing onclick handler and appends the modal call after it,
        // giving "f();return AhModal.Create(this, {});".
        this.MainContent.Add(new A("/modal", "open") { ID = "mlink", Attributes = { ["onclick"] = "f()" } }.ToModalLink());
    }

    protected override Task InitializeAsync()
    {
        // Added here, not in the constructor, because the query-string Id is bound by the time
        // InitializeAsync runs; /pages/hello?id=5 renders "id=5".
        this.MainContent.Add(new P("id=" + this.Id));
        return base.InitializeAsync();
    }

    [AjaxMethod]
    public static void Fragment(AhHttpContext context) => context.Response.Write("<b>fragment</b>");
}

/// <summary>
/// The first argument is the fixed prefix and the second the pattern for the rest, so
/// /pages/items/5 matches and /pages/items/x does not.
/// </summary>
[RegexUrl("/pages/items", "/(?<id>[0-9]+)")]
[PageTitle("Item")]
public sealed class ItemPage : SimplePageBase
{
    public ItemPage() => this.MainContent.Add(new P("an item"));
}

[CanonicalUrl("/pages/modal")]
[ModalPage(Width = 400)]
[PageTitle("Modal")]
public sealed class ModalTestPage : SimplePageBase
{
    /// <summary>
    /// Closing passes true and "/next", which the modal test expects back as triggerRefresh and
    /// redirectUrl.
    /// </summary>
    public ModalTestPage() => this.MainContent.Add(new PostBackButtonLink("Done", () => this.CloseModalWindow(true, "/next")));
}

/// <summary>A page served under a canonical root followed by a path segment.</summary>
public sealed class DocsPage(GetHandlerParams args, int segmentLength) : IPageFreeRegexHandler
{
    /// <summary>
    /// The root URL for this page: /gen/docs/abc/x reaches DocsPage while /gen/docsx does not.
    /// </summary>
    public static string GetCanonicalUrl() => "/gen/docs";
    public Task ProcessRequestAsync(AhHttpContext context)
    {
        context.Response.Write($"docs {args.Url} {segmentLength}");
        return Task.CompletedTask;
    }
}

/// <summary>A handler written the way a generated one is.</summary>
public sealed class GeneratedPages : PageFreeHandler2
{
    /// <summary>
    /// OrdinalIgnoreCase is why /gen/ITEM finds the ItemPage entry; /gen/old redirects temporarily
    /// to /gen/item without copying the query.
    /// </summary>
    protected override Dictionary<string, HandlerFactory> GetSimpleHandlers() => new(StringComparer.OrdinalIgnoreCase)
    {
        ["/gen/item"] = new HandlerFactory<ItemPage>(),
        ["/gen/old"] = new AlternateHandlerFactory("/gen/item", RedirectType.Temporary, false)
    };

    /// <summary>
    /// Regex-based factories: numeric paths under /gen/items/ go to ItemPage, and paths under
    /// DocsPage's canonical root go to DocsPage.
    /// </summary>
    protected override HandlerFactory[] GetConditionalUrls() => [new RegexHandlerFactory<ItemPage>("^/gen/items/[0-9]+$"), new CanonicalRegexHandlerFactory<DocsPage>()];
}
