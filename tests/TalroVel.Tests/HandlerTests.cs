using System.IO.Compression;
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Privobex.Web;
using Privobex.Web.Handlers;
using Privobex.Web.Handlers.Mapping;
using Xunit;

namespace TalroVel.Tests;

[Collection("Web")]
public class HandlerTests(WebHostFixture fixture)
{
    private static readonly string root = Directory.CreateTempSubdirectory("ahweb-files").FullName;

    private sealed class Text(string text) : IHttpHandler
    {
        public void ProcessRequest(AhHttpContext context) => context.Response.Write(text);
    }

    private sealed class Greeting : SimpleHandler
    {
        protected override void ProcessRequest(AhHttpContext context)
        {
            if (context.Request.QueryString["fail"] != null)
                throw new InvalidOperationException("sync failed");
            context.Response.Write("sync hello");
        }
    }

    private sealed class AsyncGreeting : SimpleAsyncHandler
    {
        protected override async Task ProcessRequestAsync(AhHttpContext context)
        {
            await Task.Yield();
            if (context.Request.QueryString["fail"] != null)
                throw new InvalidOperationException("async failed");
            context.Response.Write("async hello");
        }
    }

    private sealed class Multicast(params Handler[] handlers) : MulticastHandler
    {
        protected override IEnumerator<Handler> GetHandlersEnumerator(GetHandlerParams args) => ((IEnumerable<Handler>)handlers).GetEnumerator();
    }

    static HandlerTests()
    {
        File.WriteAllText(Path.Combine(root, "a.txt"), "plain file");
        Directory.CreateDirectory(Path.Combine(root, "h", "static"));
        File.WriteAllText(Path.Combine(root, "h", "static", "page.html"), "<p>static</p>");
        using (var gz = new GZipStream(File.Create(Path.Combine(root, "h", "static", "site.css.gz")), CompressionLevel.Optimal))
            gz.Write("body{}"u8);

        DynamicHttpHandling.AddHandler(a => a.Url == "/h/old", new RedirectHandler("/h/new", true, true));
        DynamicHttpHandling.AddHandler(a => a.Url == "/h/temp", new RedirectHandler("/h/new"));
        DynamicHttpHandling.AddHandler(a => a.Url == "/h/sync", new Greeting());
        DynamicHttpHandling.AddHandler(a => a.Url == "/h/async", new AsyncGreeting());
        DynamicHttpHandling.AddHandler(a => a.Url == "/a.txt", new AhStaticFileHandler(root));
#pragma warning disable CS0618
        var staticHandler = (Handler)Activator.CreateInstance(Type.GetType("Privobex.Web.Handlers.StaticHandler, TalroVel")!, (Func<GetHandlerParams, string>)(a => Path.Combine(root, a.Url.TrimStart('/'))))!;
#pragma warning restore CS0618
        DynamicHttpHandling.AddHandler(a => a.Url.StartsWith("/h/static/"), staticHandler);

        var list = new HandlerList(new Handler((GetHandlerParams a) => null!), new ConditionalHandler(a => a.Url.EndsWith("/list"), new Handler((GetHandlerParams a) => new Text("from list"))));
        var map = new HandlerMap();
        map.MapHandler(new ExtensionMappingRule(".json"), new Handler((GetHandlerParams a) => new Text("by extension")));
        map.MapHandler(new DelegatingMappingRule(a => a.Url.EndsWith("/rule")), new Handler((GetHandlerParams a) => new Text("by rule")));
        map.MapHandler(AlwaysExecuteMappingRule.Instance, new Privobex.Web.Handlers.DelegatingHandler(c => c.Response.Write("always"), false));
        var factory = new DelegatingHttpHandlerFactory(a => a.Url.EndsWith("/factory") ? new Text("from factory") : null!);
        DynamicHttpHandling.AddHandler(a => a.Url.StartsWith("/h/compose/"), new Multicast(
            list,
            new Handler((GetHandlerParams a) => ((IHttpHandlerFactory)factory).GetHandler(a.Context, a.RequestType, a.Url, a.PathTranslated)!),
            map));
    }

    private HttpClient Client => fixture.Client;

    [Theory]
    [InlineData("/h/old?q=1", HttpStatusCode.MovedPermanently, "/h/new?q=1")]
    [InlineData("/h/temp?q=1", HttpStatusCode.Redirect, "/h/new")]
    public async Task RedirectHandlerRedirects(string url, HttpStatusCode status, string location)
    {
        var response = await this.Client.GetAsync(url);
        Assert.Equal(status, response.StatusCode);
        Assert.Equal(location, response.Headers.Location?.OriginalString);
    }

    [Theory]
    [InlineData("/h/sync", "sync")]
    [InlineData("/h/async", "async")]
    public async Task SimpleHandlersAnswerAndReportTheirOwnErrors(string url, string kind)
    {
        var ok = await this.Client.GetAsync(url);
        Assert.Equal(kind + " hello", await ok.Content.ReadAsStringAsync());
        Assert.Equal("text/plain", ok.Content.Headers.ContentType?.MediaType);

        var failed = await this.Client.GetAsync(url + "?fail=1");
        Assert.Equal(HttpStatusCode.InternalServerError, failed.StatusCode);
        Assert.Equal($"ERROR: {kind} failed", await failed.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task StaticFilesAreServedWithTheirContentType()
    {
        var file = await this.Client.GetAsync("/a.txt");
        Assert.Equal("plain file", await file.Content.ReadAsStringAsync());
        Assert.Equal("text/plain", file.Content.Headers.ContentType?.MediaType);

        var page = await this.Client.GetAsync("/h/static/page.html");
        Assert.Equal("<p>static</p>", await page.Content.ReadAsStringAsync());
        Assert.Equal("text/html", page.Content.Headers.ContentType?.MediaType);
        Assert.NotNull(page.Content.Headers.LastModified);

        using var conditional = new HttpRequestMessage(HttpMethod.Get, "/h/static/page.html");
        conditional.Headers.IfModifiedSince = page.Content.Headers.LastModified;
        Assert.Equal(HttpStatusCode.NotModified, (await this.Client.SendAsync(conditional)).StatusCode);

        using var gzip = new HttpRequestMessage(HttpMethod.Get, "/h/static/site.css") { Headers = { { "Accept-Encoding", "gzip" } } };
        var zipped = await this.Client.SendAsync(gzip);
        Assert.Equal(["gzip"], zipped.Content.Headers.ContentEncoding);
        Assert.Equal("text/css", zipped.Content.Headers.ContentType?.MediaType);
        var unzipped = await this.Client.GetAsync("/h/static/site.css");
        Assert.Equal("body{}", await unzipped.Content.ReadAsStringAsync());
    }

    [Theory]
    [InlineData("/h/compose/list", "from list")]
    [InlineData("/h/compose/factory", "from factory")]
    [InlineData("/h/compose/x.json", "by extension")]
    [InlineData("/h/compose/rule", "by rule")]
    [InlineData("/h/compose/other", "always")]
    public async Task ComposedHandlersPickInOrder(string url, string expected)
    {
        Assert.Equal(expected, await this.Client.GetStringAsync(url));
    }

    [Fact]
    public async Task DownloadXmlReadsWhatAHandlerOn127001Serves()
    {
        DynamicHttpHandling.AddHandler(a => a.Url == "/h/data.xml", new Handler((AhHttpContext c) =>
        {
            c.Response.ContentType = "text/xml";
            c.Response.Write("<root><item>1</item></root>");
        }));
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        await using var app = builder.Build();
        app.UseAhWeb();
        await app.StartAsync();

#pragma warning disable SYSLIB0014
        using var client = new WebClient();
#pragma warning restore SYSLIB0014
        var document = client.DownloadXml(app.Urls.First() + "/h/data.xml");
        Assert.Equal("1", document.Root?.Element("item")?.Value);
    }
}
