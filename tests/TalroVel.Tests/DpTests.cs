/*
 * Drives data-bound pages and controls through the shared test web host. A page renders an HTML
 * shell whose script setup holds the binder name, computed functions, validators, the initial data
 * and the post URL. JSON posts to the same URL carry a type header that chooses between processing
 * the data and validating one property. ProcessData's result goes back as JSON, and the redirect
 * and close-modal choices go back as response headers. A widget placed on a plain page answers
 * posts in the same way, and static endpoint methods are served once the static constructor has
 * registered their handler. Other tests check the Knockout markup controls and both faux master
 * page templaters.
 */
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Privobex.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.DP;
using Privobex.Web.Handlers;
using Privobex.Web.PageFree;
using Xunit;
using Legacy = Privobex.ProGet.WebApplication.Controls.FauxMasterPage;

namespace TalroVel.Tests;

public sealed class Order
{
    public string Name { get; set; } = "";
    /// <summary>
    /// The validator runs on the server. The rendered validator config marks it with
    /// ServerValidate, and "validate" posts naming Quantity are answered by it.
    /// </summary>
    [DpValidate(ServerValidatorType = typeof(QuantityValidator))]
    public int Quantity { get; set; }
    /// <summary>
    /// This JavaScript body is written into the page as a function literal, not as a string. On the
    /// server Twice is never computed, so posts return 0 for it.
    /// </summary>
    [DpComputed("return this.Quantity() * 2;")]
    public int Twice { get; set; }
}

public sealed class QuantityValidator : IDpServerValidator
{
    /// <summary>
    /// A positive quantity gives true, which converts to a passing result; zero or less fails with
    /// this message. The value is cast straight to int.
    /// </summary>
    public ValidationResults Validate(string propertyName, object propertyValue, object data) => (int)propertyValue > 0 ? true : new ValidationResults(false, "Quantity must be positive.");
}

[CanonicalUrl("/dp/orders")]
[PageTitle("Orders")]
public sealed class OrdersPage : DpPageBase<Order, Order>
{
    protected override string GetBaseResourcePath() => "dp/Orders";
    public override Order CreateInitialData() => new() { Name = "first", Quantity = 1 };
    /// <summary>
    /// The name "done" sets a redirect and "close" asks the modal to close and refresh; both come
    /// back as response headers. The returned order has an upper-cased name and the same quantity,
    /// and Twice stays 0.
    /// </summary>
    public override Order ProcessData(Order data)
    {
        if (data.Name == "done")
            this.RedirectUrl = "/dp/next";
        if (data.Name == "close")
            this.CloseModalOptions = new CloseModalOptions { TriggerRefresh = true };
        return new Order { Name = data.Name.ToUpperInvariant(), Quantity = data.Quantity };
    }
}

/// <summary>
/// The resource manager maps paths to themselves under /resources, which is where the rendered
/// script and stylesheet links point.
/// </summary>
public sealed class CounterWidget() : DpControlBase<Order, Order>(new ClientResourceManager("/resources", p => p))
{
    protected override string GetBaseResourcePath() => "dp/Counter";
    /// <summary>
    /// Adds one to the posted quantity, so a post of 4 answers 5.
    /// </summary>
    public override Order ProcessData(Order data) => new() { Name = "widget", Quantity = data.Quantity + 1 };
}

[CanonicalUrl("/dp/ids")]
public sealed class IdsPage : DpPageBase<Order, Order>
{
    protected override string GetBaseResourcePath() => "dp/Orders";
    public override Order CreateInitialData() => new();
    public override Order ProcessData(Order data) => data;
    /// <summary>
    /// Only the inner Div sets IsIdRequired. It gets id dp0 and its child span gets dp0_dp0, while
    /// the outer Div and the sibling span render with no id.
    /// </summary>
    protected override ISimpleControl CreateMainContentControl() => new Privobex.Web.Controls.SimpleHtml.Div(
        new Privobex.Web.Controls.SimpleHtml.Div(new Privobex.Web.Controls.SimpleHtml.Span("in")) { IsIdRequired = true },
        new Privobex.Web.Controls.SimpleHtml.Span("beside"));
}

[CanonicalUrl("/dp/widget")]
public sealed class WidgetPage : SimplePageBase
{
    /// <summary>
    /// The widget sits in the page's main content, so its markup, resources and post handling all
    /// come through /dp/widget.
    /// </summary>
    public WidgetPage() => this.MainContent.Add(new CounterWidget());
}

/// <summary>
/// Add is reached at an internal URL built from the method. Double is routed by its template under
/// the dpapi namespace, so 21 answers 42.
/// </summary>
[DpEndPoint]
[ApiNamespace("dpapi")]
public static class OrderEndpoints
{
    public static int Add(int a, int b) => a + b;
    [ApiMethod("double/{n}")]
    public static int Double(int n) => n * 2;
}

[Collection("Web")]
public class DpTests(WebHostFixture fixture)
{
    /// <summary>
    /// Runs once before any test in the class, and registers the endpoint handler for every type in
    /// this assembly.
    /// </summary>
    static DpTests() => DynamicHttpHandling.AddHandler(new DpEndPointHandler(typeof(DpTests).Assembly));

    private HttpClient Client => fixture.Client;

    /// <summary>
    /// The type header tells the page to either process the data or validate it. The property
    /// header names the single property to validate.
    /// </summary>
    private Task<HttpResponseMessage> PostAsync(string url, string type, string json, string? property = null)
    {
        var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = new StringContent(json, Encoding.UTF8, "application/json") };
        request.Headers.Add("x-inedodp-ptype", type);
        if (property is not null)
            request.Headers.Add("x-inedodp-vprop", property);
        return this.Client.SendAsync(request);
    }

    [Fact]
    public async Task DpPageRendersItsShellAndAnswersPosts()
    {
        var html = await this.Client.GetStringAsync("/dp/orders");
        Assert.Contains("<title>Orders</title>", html);
        Assert.Contains("<div id=\"dp-root\"><h2 data-bind=\"text: Name\"></h2>", html);
        Assert.Contains("/resources/TalroVel/DP/dp.js", html);
        // The page config shows the binder's class name, the computed inlined as a function, the
        // initial data from CreateInitialData (with Twice 0), and the canonical URL as the post
        // target.
        Assert.Contains("if (DpContext) (new DpContext({\"Binder\":\"OrdersPage\",\"Computeds\":[{\"Name\":\"Twice\",\"Computed\":function(){return this.Quantity() * 2;}}],\"Data\":{\"Name\":\"first\",\"Quantity\":1,\"Twice\":0},\"PostUrl\":\"/dp/orders\"", html);
        Assert.Contains("\"Validators\":[{\"Name\":\"Quantity\",\"Validator\":{\"ServerValidate\":true,\"Type\":1}}", html);

        var post = await this.PostAsync("/dp/orders", "default", "{\"Name\":\"ann\",\"Quantity\":3}");
        Assert.Equal("application/json", post.Content.Headers.ContentType?.MediaType);
        Assert.Equal("{\"Name\":\"ANN\",\"Quantity\":3,\"Twice\":0}", await post.Content.ReadAsStringAsync());

        Assert.Equal(["/dp/next"], (await this.PostAsync("/dp/orders", "default", "{\"Name\":\"done\"}")).Headers.GetValues("x-inedodp-redirect"));
        Assert.Contains("\"TriggerRefresh\":true", (await this.PostAsync("/dp/orders", "default", "{\"Name\":\"close\"}")).Headers.GetValues("x-inedodp-closemodal").Single());

        Assert.Contains("\"IsValid\":false", await (await this.PostAsync("/dp/orders", "validate", "{\"Quantity\":0}", "Quantity")).Content.ReadAsStringAsync());
        Assert.Contains("\"IsValid\":true", await (await this.PostAsync("/dp/orders", "validate", "{\"Quantity\":5}", "Quantity")).Content.ReadAsStringAsync());

        // Only a container that asks for IDs gives them, to itself and its children.
        var ids = await this.Client.GetStringAsync("/dp/ids");
        // The child's id is built from the parent's: dp0_dp0.
        Assert.Contains("<div id=\"dp0\"><span id=\"dp0_dp0\">in</span></div>", ids);
        Assert.Contains("<span>beside</span>", ids);
    }

    [Fact]
    public async Task DpControlInsideAPageRendersAndAnswersItsPost()
    {
        var html = await this.Client.GetStringAsync("/dp/widget");
        // The widget's root id is generated, so it is read from the markup and then looked for in
        // the RootElementId entry of the config.
        var id = Regex.Match(html, "<div id=\"([^\"]+)\"><span data-bind=\"text: Quantity\"></span>").Groups[1].Value;
        Assert.NotEmpty(id);
        Assert.Contains($"\"RootElementId\":\"{id}\"", html);
        Assert.Contains("/resources/TalroVel/DP/dp.js", html);
        // The base path "dp/Counter" shows up lower-cased in both the .js and .css links.
        Assert.Contains("dp/counter.js", html);
        Assert.Contains("dp/counter.css", html);

        var post = await this.PostAsync("/dp/widget", "default", "{\"Quantity\":4}");
        Assert.Equal("{\"Name\":\"widget\",\"Quantity\":5,\"Twice\":0}", await post.Content.ReadAsStringAsync());
    }

    [Fact]
    public void KnockoutMarkupRenders()
    {
        Assert.Equal("<button data-bind=\"DP: Post\" class=\"button\">Save</button>", new DpPostButton("Save").ToString());
        // Line endings are normalized so the check gives the same result whatever newline the
        // platform writes.
        Assert.Equal("<!-- ko if: x -->\n<span>in</span><!-- /ko -->\n", new KoElement(KoBind.@if("x"), new Privobex.Web.Controls.SimpleHtml.Span("in")).ToString()!.ReplaceLineEndings("\n"));
        // With no settings, the status is 0 and the size is "14px", written as an HTML-escaped
        // JSON string in the params attribute.
        Assert.Equal("<dp-statusimg params=\"Status: 0, Size: &quot;14px&quot;\"></dp-statusimg>", new DpStatusImg().ToString());

        var picker = new DpTimePicker { TimeFormat = "HH:mm", TimeFromMidnight = new TimeSpan(14, 5, 0) };
        Assert.Equal(new TimeSpan(14, 5, 0), picker.TimeFromMidnight);
        // The time is formatted with TimeFormat, so 14 hours 5 minutes appear as "14:05".
        Assert.Contains("Text: &quot;14:05&quot;", picker.ToString());

        var culture = CultureInfo.CurrentCulture;
        // German culture writes a comma as the decimal separator. The check shows that Format
        // still writes a dot for decimal and double, and plain digits for short.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            Assert.Equal(["1.5", "2.5", "3"], new object[] { 1.5m, 2.5d, (short)3 }.Select(KoBindingExpression.Format));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public async Task EndPointsAnswerJsonAndRefuseBadArguments()
    {
        // The URL is built from the MethodInfo, and the arguments are read from the query string
        // by name.
        var url = DpEndPointHandler.GetInternalMethodUrl(typeof(OrderEndpoints).GetMethod(nameof(OrderEndpoints.Add))!);
        Assert.Equal("5", await this.Client.GetStringAsync(url + "?a=2&b=3"));
        var bad = await this.Client.GetAsync(url + "?a=x&b=3");
        Assert.Equal(HttpStatusCode.BadRequest, bad.StatusCode);
        Assert.Contains("\"a\" is invalid", await bad.Content.ReadAsStringAsync());
        // Leaving out b is refused as well. The next line shows that a method not declared by the
        // class, ToString, answers 404.
        Assert.Equal(HttpStatusCode.BadRequest, (await this.Client.GetAsync(url + "?a=1")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await this.Client.GetAsync(url.Replace("/Add", "/ToString"))).StatusCode);

        Assert.Equal("42", await this.Client.GetStringAsync("/dpapi/double/21"));
        // The endpoint route does not take PATCH, so the request passes on to whatever answers
        // with the body "fallthrough".
        Assert.Equal("fallthrough", await (await this.Client.SendAsync(new HttpRequestMessage(HttpMethod.Patch, "/dpapi/double/21"))).Content.ReadAsStringAsync());
    }

    [Fact]
    public void FauxMasterPagesReplaceNames()
    {
        var current = new StringWriter();
        using (var html = new SlimHtmlTextWriter(current))
            Privobex.Web.Controls.FauxMasterPage.Parse("$[Count] items").Render(html, new List<int> { 1, 2 });
        Assert.Equal("2 items", current.ToString());

        // The legacy templater HTML-encodes string values, writes LiteralHtml as it is, and leaves
        // a placeholder with no matching property as literal text.
        var page = Legacy.Load(new StringReader("<title>$[Title]</title>$[Body]$[Unknown]"));
        var writer = new StringWriter();
        using (var html = new SlimHtmlTextWriter(writer))
            page.Render(html, new { Title = "A & B", Body = new LiteralHtml("<p>x</p>") });
        Assert.Equal("<title>A &amp; B</title><p>x</p>$[Unknown]", writer.ToString());
    }
}
