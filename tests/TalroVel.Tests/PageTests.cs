/*
 * Drives the pages over HTTP through the shared fixture client. It checks routing, redirects, form
 * binding with validation and anti-CSRF, modal close, partial render, table callbacks,
 * query-string binding and Ajax delegates. Form posts name controls by ids such as ah0~ah1, where
 * ah1 is the name input (the first control added to HelloPage's main content) and ah2 the Save
 * button. __AhTrigger says which control fired and __AhEvent which event it raised. Posts that
 * should fire a click carry a token read from an earlier GET of the same page.
 */
using System.Net;
using System.Text.RegularExpressions;
using Privobex.Web.Handlers;
using Privobex.Web.PageFree;
using Xunit;

namespace TalroVel.Tests;

[Collection("Web")]
public class PageTests(WebHostFixture fixture)
{
    /// <summary>
    /// The static constructor runs once, before this class is first used. It adds a handler for
    /// every /gen/ URL to the process-wide table, so GeneratedPages stays reachable for the rest of
    /// the run.
    /// </summary>
    static PageTests() => DynamicHttpHandling.AddHandler(a => a.Url.StartsWith("/gen/"), new GeneratedPages());

    private HttpClient Client => fixture.Client;

    /// <summary>
    /// Pulls the hex token out of the hidden __AhAntiCsrf input; when there is no match it returns
    /// an empty string.
    /// </summary>
    private static string Token(string html) => Regex.Match(html, "name=\"__AhAntiCsrf\" value=\"([0-9A-F]+)\"").Groups[1].Value;

    private Task<HttpResponseMessage> PostAsync(string url, Dictionary<string, string> form, string? header = null)
    {
        var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = new FormUrlEncodedContent(form) };
        // The header text is split on colons and only the parts before and after the first colon
        // are used, so "ah-callback:1" sends header ah-callback with value 1, and any text after a
        // second colon is dropped.
        if (header is not null)
            request.Headers.Add(header.Split(':')[0], header.Split(':')[1]);
        return this.Client.SendAsync(request);
    }

    [Fact]
    public async Task PageIsFoundByCanonicalOrRegexUrlAndRendered()
    {
        // The mixed-case URL checks that canonical lookup ignores case.
        foreach (var url in new[] { "/pages/hello", "/PAGES/Hello" })
        {
            var response = await this.Client.GetAsync(url);
            Assert.Equal("text/html", response.Content.Headers.ContentType?.MediaType);
            var html = await response.Content.ReadAsStringAsync();
            Assert.Contains("<title>Hello</title>", html);
            Assert.Contains("<meta name=\"page\" content=\"hello\" />", html);
            Assert.Contains("<div id=\"part\">partial content</div>", html);
            // HelloPage does not add this paragraph itself; it comes from the page around
            // HelloPage's content.
            Assert.Contains("<p>TestApp &#169;", html);
            // Assert.Single requires exactly one InitializeForms call in the rendered page.
            Assert.Single(Regex.Matches(html, "AhValidation.InitializeForms"));
        }

        var item = await this.Client.GetStringAsync("/pages/items/5");
        Assert.Contains("<title>Item</title>", item);
        // Only digits may follow the prefix, so a letter gives 404.
        Assert.Equal(HttpStatusCode.NotFound, (await this.Client.GetAsync("/pages/items/x")).StatusCode);
    }

    [Fact]
    public async Task AlternateUrlRedirectsToTheCanonicalOne()
    {
        var response = await this.Client.GetAsync("/pages/old?id=3");
        Assert.Equal(HttpStatusCode.MovedPermanently, response.StatusCode);
        Assert.Equal("/pages/hello?id=3", response.Headers.Location?.OriginalString);
    }

    [Fact]
    public async Task FormPostBindsValidatesAndFiresTheClickedControl()
    {
        var token = Token(await this.Client.GetStringAsync("/pages/hello"));

        // An empty name fails the Required check. The response carries validation results and the
        // message, and Saved stays null because the click is not run.
        var invalid = await (await this.PostAsync("/pages/hello", new() { ["__AhAntiCsrf"] = token, ["ah0~ah1"] = "", ["__AhTrigger"] = "ah0~ah2", ["__AhEvent"] = "click" })).Content.ReadAsStringAsync();
        Assert.Contains("data-ahvalidationresults=", invalid);
        Assert.Contains("Name is required", invalid);
        Assert.Null(HelloPage.Saved);

        // Reuses the same token; the page echoes the posted value back into the input.
        var valid = await this.PostAsync("/pages/hello", new() { ["__AhAntiCsrf"] = token, ["ah0~ah1"] = "Ann", ["__AhTrigger"] = "ah0~ah2", ["__AhEvent"] = "click" });
        Assert.Equal(HttpStatusCode.OK, valid.StatusCode);
        Assert.Contains("value=\"Ann\"", await valid.Content.ReadAsStringAsync());
        Assert.Equal("Ann", HelloPage.Saved);

        // With no __AhAntiCsrf field the post is refused with 403.
        var forged = await this.PostAsync("/pages/hello", new() { ["ah0~ah1"] = "Eve", ["__AhTrigger"] = "ah0~ah2", ["__AhEvent"] = "click" });
        Assert.Equal(HttpStatusCode.Forbidden, forged.StatusCode);
    }

    [Fact]
    public async Task ModalPageRendersTheModalTemplateAndClosesWithTheRedirectUrl()
    {
        var html = await this.Client.GetStringAsync("/pages/modal");
        // Width 400 comes from the ModalPage attribute; the other sizes stay null.
        Assert.Contains("inedojq_initmodal({\"helpUrl\":null,\"minWidth\":null,\"minHeight\":null,\"width\":400", html);
        Assert.Contains("divOverflow", html);

        // ah0~ah1 here is the Done button, the only control the modal page adds.
        var closed = await (await this.PostAsync("/pages/modal", new() { ["__AhAntiCsrf"] = Token(html), ["__AhTrigger"] = "ah0~ah1", ["__AhEvent"] = "click" })).Content.ReadAsStringAsync();
        Assert.Contains("var redirectUrl = \"/next\";", closed);
        Assert.Contains("var triggerRefresh = true;", closed);
        Assert.Contains("var closeArgs = null;", closed);
    }

    [Fact]
    public async Task PartialRenderAndCallbacksAnswerJson()
    {
        // Form keys name the controls to render by their IDs; the answer is a JSON object holding
        // each control's HTML under its ID.
        var partial = await this.PostAsync("/pages/hello", new() { ["part"] = "", ["mlink"] = "" }, "ah-partialrender:thousand");
        var parts = System.Text.Json.JsonDocument.Parse(await partial.Content.ReadAsStringAsync()).RootElement;
        Assert.Equal("<div id=\"part\">partial content</div>", parts.GetProperty("part").GetString());
        Assert.Contains("onclick=\"f();return AhModal.Create(this, {});\"", parts.GetProperty("mlink").GetString());
        // An unexpected header value gives 500, and the body shows that value HTML-encoded, so
        // "a<b" appears as a&lt;b.
        var unexpected = await this.PostAsync("/pages/hello", new(), "ah-partialrender:a<b");
        Assert.Equal(HttpStatusCode.InternalServerError, unexpected.StatusCode);
        Assert.Contains("(\"a&lt;b\")", await unexpected.Content.ReadAsStringAsync());

        // Calls back to the table, the fourth control added, with skip 4 and take 2; the rows
        // callback yields indexes 4 and 5, so "row 6" must be absent.
        var rows = await this.PostAsync("/pages/hello", new() { ["__AhTrigger"] = "ah0~ah4", ["__AhEvent"] = "ahTable", ["__AhEventArgument"] = "{\"skip\":4,\"take\":2}" }, "ah-callback:1");
        Assert.Equal("application/json", rows.Content.Headers.ContentType?.MediaType);
        var json = await rows.Content.ReadAsStringAsync();
        Assert.Contains("row 4", json);
        Assert.Contains("row 5", json);
        Assert.DoesNotContain("row 6", json);
    }

    [Fact]
    public async Task QueryStringArgumentsAreBoundAndUrlsBuilt()
    {
        Assert.Contains("<p>id=5</p>", await this.Client.GetStringAsync("/pages/hello?id=5"));
        // BuildUrl accepts the property name in either case and writes the parameter as lower-case
        // id.
        Assert.Equal("/pages/hello?id=7", Privobex.Web.HttpArgs.HttpArgumentProvider.BuildUrl<HelloPage>(new KeyValuePair<string, object?>("Id", 7)));
        Assert.Equal("/pages/hello?id=8", Privobex.Web.HttpArgs.HttpArgumentProvider.BuildUrl<HelloPage>(new KeyValuePair<string, object?>("id", 8)));
    }

    [Fact]
    public async Task PageFreeHandler2RoutesExactAndRegexUrls()
    {
        Assert.Contains("<title>Item</title>", await this.Client.GetStringAsync("/gen/item"));
        Assert.Contains("<title>Item</title>", await this.Client.GetStringAsync("/gen/ITEM"));
        Assert.Contains("<title>Item</title>", await this.Client.GetStringAsync("/gen/items/12"));
        Assert.Equal(HttpStatusCode.Redirect, (await this.Client.GetAsync("/gen/old")).StatusCode);
        // DocsPage writes the URL and the segment length it was given; the test expects 3 for this
        // path.
        Assert.Equal("docs /gen/docs/abc/x 3", await this.Client.GetStringAsync("/gen/docs/abc/x"));
        // docsx shares the root's characters but continues past them without a slash, and the test
        // expects no factory to match it.
        Assert.Equal(HttpStatusCode.NotFound, (await this.Client.GetAsync("/gen/docsx")).StatusCode);
    }

    [Fact]
    public async Task AjaxDelegateContentLoadsFromItsUrl()
    {
        var html = await this.Client.GetStringAsync("/pages/hello");
        // Reads, from the rendered script, the URL the page loads the Ajax delegate's content
        // from.
        var url = Regex.Match(html, "load\\('([^']+)'").Groups[1].Value;
        Assert.StartsWith("/0x44/", url);
        Assert.Equal("<b>fragment</b>", await this.Client.GetStringAsync(url));
    }
}
