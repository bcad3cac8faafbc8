/*
 * Registers URL-matched handlers with the process-wide dynamic dispatcher in a static constructor,
 * then sends requests through the shared test host. The handlers cover redirects, sync and async
 * simple handlers, a static file, and a composed handler that tries its members in order. Simple
 * handlers turn a thrown exception into a 500 response whose plain-text body holds the message.
 * The last test starts a separate slim web app on a free loopback port, so an XML download travels
 * over real HTTP.
 */
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Privobex.Web;
using Privobex.Web.Handlers;
using Xunit;

namespace TalroVel.Tests;

[Collection("Web")]
public class HandlerTests(WebHostFixture fixture)
{
    /// <summary>
    /// The temporary folder is created once per process, and the static constructor writes a.txt
    /// into it before any test runs.
    /// </summary>
    private static readonly string root = Directory.CreateTempSubdirectory("ahweb-files").FullName;

    private sealed class Text(string text) : IHttpHandler
    {
        public void ProcessRequest(AhHttpContext context) => context.Response.Write(text);
    }

    private sealed class Greeting : SimpleHandler
    {
        protected override void ProcessRequest(AhHttpContext context)
        {
            // Any "fail" query value throws. The base class then answers 500 with the body "ERROR:
            // sync failed".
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
        /// <summary>
        /// The handlers are returned in array order and the request arguments are ignored, so the
        /// order of the array decides which handler answers.
        /// </summary>
        protected override IEnumerator<Handler> GetHandlersEnumerator(GetHandlerParams args) => ((IEnumerable<Handler>)handlers).GetEnumerator();
    }

    static HandlerTests()
    {
        File.WriteAllText(Path.Combine(root, "a.txt"), "plain file");

        // The permanent redirect answers 301 and keeps the query string. The plain form below
        // answers 302 and drops it.
        DynamicHttpHandling.AddHandler(a => a.Url == "/h/old", new RedirectHandler("/h/new", true, true));
        DynamicHttpHandling.AddHandler(a => a.Url == "/h/temp", new RedirectHandler("/h/new"));
        DynamicHttpHandling.AddHandler(a => a.Url == "/h/sync", new Greeting());
        DynamicHttpHandling.AddHandler(a => a.Url == "/h/async", new AsyncGreeting());
        DynamicHttpHandling.AddHandler(a => a.Url == "/a.txt", new AhStaticFileHandler(root));

        // The first member returns null and is passed over. The conditional handler answers only
        // for URLs ending in /first, and the delegating one writes "always" for anything left, so
        // /h/compose/other gets "always".
        DynamicHttpHandling.AddHandler(a => a.Url.StartsWith("/h/compose/"), new Multicast(
            new Handler((GetHandlerParams a) => null!),
            new ConditionalHandler(a => a.Url.EndsWith("/first"), new Handler((GetHandlerParams a) => new Text("first"))),
            new Privobex.Web.Handlers.DelegatingHandler(c => c.Response.Write("always"), false)));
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
    }

    [Theory]
    [InlineData("/h/compose/first", "first")]
    [InlineData("/h/compose/other", "always")]
    public async Task ComposedHandlersPickInOrder(string url, string expected)
    {
        Assert.Equal(expected, await this.Client.GetStringAsync(url));
    }

    [Fact]
    public async Task DownloadXmlReadsWhatAHandlerOn127001Serves()
    {
        // The handler is added to the process-wide dispatcher and stays registered after this
        // test.
        DynamicHttpHandling.AddHandler(a => a.Url == "/h/data.xml", new Handler((AhHttpContext c) =>
        {
            c.Response.ContentType = "text/xml";
            c.Response.Write("<root><item>1</item></root>");
        }));
        var builder = WebApplication.CreateSlimBuilder();
        // Port 0 lets the server pick a free port, and app.Urls reports the address it actually
        // bound.
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        await using var app = builder.Build();
        app.UseAhWeb();
        await app.StartAsync();

#pragma warning disable SYSLIB0014
        // WebClient is marked obsolete, so that warning is turned off only around this line.
        using var client = new WebClient();
#pragma warning restore SYSLIB0014
        var document = client.DownloadXml(app.Urls.First() + "/h/data.xml");
        Assert.Equal("1", document.Root?.Element("item")?.Value);
    }
}
