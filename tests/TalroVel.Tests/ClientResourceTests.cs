/*
 * Checks client resources in two ways: through the shared web host's HTTP client, and by driving a
 * resource manager directly. Over HTTP, a packed stylesheet is served with its media type and an
 * ETag. A matching If-None-Match gets 304, and a Brotli request gets a compressed body that
 * decodes to the same text. Missing files get the handler's own message. Direct calls check that
 * resources in a cycle of dependencies are written once, each after what it needs, and that a
 * ClientResource opens straight from the test assembly's pack.
 */
using System.IO.Compression;
using System.Net;
using Privobex.Web.ClientResources;
using Privobex.Web.Handlers;
using Xunit;

namespace TalroVel.Tests;

/// <summary>
/// Tests in the xUnit collection "Web" share that collection's WebHostFixture and do not run in
/// parallel with one another.
/// </summary>
[Collection("Web")]
public class ClientResourceTests(WebHostFixture fixture)
{
    /// <summary>
    /// The expected stylesheet text is read from the source tree, three folders above the test
    /// output directory, so served bodies are compared with the file itself.
    /// </summary>
    private static readonly string SiteCss = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "../../../ClientResources/css/site.css"));

    private HttpClient Client => fixture.Client;

    [Fact]
    public async Task PackedResourceIsServedWithTypeETagAndBrotli()
    {
        var plain = await this.Client.GetAsync("/resources/TalroVel.Tests/css/site.css");
        Assert.Equal(HttpStatusCode.OK, plain.StatusCode);
        Assert.Equal("text/css", plain.Content.Headers.ContentType?.MediaType);
        Assert.Equal(SiteCss, await plain.Content.ReadAsStringAsync());
        var etag = Assert.Single(plain.Headers.GetValues("ETag"));
        // The ETag must be 40 lowercase hex digits inside double quotes.
        Assert.Matches("^\"[0-9a-f]{40}\"$", etag);

        using var conditional = new HttpRequestMessage(HttpMethod.Get, "/resources/TalroVel.Tests/css/site.css") { Headers = { { "If-None-Match", etag } } };
        Assert.Equal(HttpStatusCode.NotModified, (await this.Client.SendAsync(conditional)).StatusCode);

        // The path differs in letter case from the first request ("CSS/Site.css"), so this also
        // checks that lookup ignores case.
        using var br = new HttpRequestMessage(HttpMethod.Get, "/resources/TalroVel.Tests/CSS/Site.css") { Headers = { { "Accept-Encoding", "br" } } };
        var compressed = await this.Client.SendAsync(br);
        Assert.Equal(["br"], compressed.Content.Headers.ContentEncoding);
        using var reader = new StreamReader(new BrotliStream(await compressed.Content.ReadAsStreamAsync(), CompressionMode.Decompress));
        Assert.Equal(SiteCss, await reader.ReadToEndAsync());

        // The script comes back byte for byte, its trailing newline included.
        Assert.Equal("var x=1;\n", await this.Client.GetStringAsync("/resources/TalroVel.Tests/app.js"));
        // A missing file is the handler's own 404; a missing source map is handed on.
        var missing = await this.Client.GetAsync("/resources/TalroVel.Tests/missing.js");
        Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
        Assert.Equal("Resource missing.js does not exist.", await missing.Content.ReadAsStringAsync());
        Assert.Equal("fallthrough", await (await this.Client.GetAsync("/resources/TalroVel.Tests/app.js.map")).Content.ReadAsStringAsync());
    }

    [Fact]
    public void ResourcesThatNeedEachOtherAreWrittenOnce()
    {
        // The second argument, p => p, hands every path back unchanged, so the written tags carry
        // plain paths under "/r".
        var manager = new ClientResourceManager("/r", p => p);
        // a.js needs b.js, which needs a.js again, so writing must stop at a resource already
        // written rather than loop.
        manager.IncludeClientResource(new JavascriptResource("a.js", new JavascriptResource("b.js", new JavascriptResource("a.js"))));
        var html = new StringWriter();
        using (var writer = new Privobex.Web.SlimHtmlTextWriter(html))
            ((Privobex.Web.Controls.ISimpleControl)manager).WriteHtml(writer);
        // Splitting on "a.js" gives one more piece than there are matches, so a count of 1 means
        // the file was written exactly once.
        Assert.Equal(1, html.ToString().Split("a.js").Length - 1);
        Assert.True(html.ToString().IndexOf("b.js") < html.ToString().IndexOf("a.js"));
    }

    [Fact]
    public void ClientResourceOpensFromThePack()
    {
        // Open reads css/site.css from the test assembly's pack, without going through HTTP.
        using var stream = new ClientResource(typeof(ClientResourceTests).Assembly, "css/site.css").Open(new ClientResourceManager("/resources", p => p));
        Assert.Equal(SiteCss, new StreamReader(stream).ReadToEnd());
    }
}
