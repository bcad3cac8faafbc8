/*
 * Tests for the shared in-process host from the "Web" collection. The static constructor registers
 * one handler per /rt/ path with DynamicHttpHandling. Each test sends requests through the
 * fixture's client or test server and checks the status, headers and body that come back. Static
 * TaskCompletionSource fields let handlers and the background work they queue signal the tests
 * waiting on them. The last two tests do not use the fixture: one starts its own bare host with
 * only the background queue, and one calls the key protection methods directly.
 */
using System.IO.Compression;
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Privobex.Web;
using Privobex.Web.Handlers;
using Privobex.Web.Security;
using Xunit;

namespace TalroVel.Tests;

/// <summary>
/// AjaxMethodAnswersJsonAtItsUrl reaches these methods at the URL that Ajax.GetUrl builds for each
/// one, passing a and b in the query string.
/// </summary>
public static class RuntimeAjax
{
    [AjaxMethod(false)]
    public static int Add(int a, int b) => a + b;

    [AjaxMethod(false)]
    public static async Task<int> AddAsync(int a, int b)
    {
        // Yielding returns a task that is not yet complete, so the test covers an awaited result
        // rather than one that is already finished.
        await Task.Yield();
        return a + b;
    }
}

/// <summary>
/// The collection attribute gives every test the one WebHostFixture instance, with its host and
/// client. xUnit does not run tests in the same collection in parallel.
/// </summary>
[Collection("Web")]
public class WebRuntimeTests(WebHostFixture fixture)
{
    /// <summary>
    /// Set from a queued work item with the path that item captured. RunContinuationsAsynchronously
    /// keeps the test's continuation off the background worker's thread.
    /// </summary>
    private static readonly TaskCompletionSource<string> backgroundRan = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private static readonly TaskCompletionSource shimBackgroundRan = new(TaskCreationOptions.RunContinuationsAsynchronously);
    /// <summary>
    /// The GUID makes the temp file name unique to this run. The upload test deletes the file after
    /// reading it.
    /// </summary>
    private static readonly string uploadPath = Path.Combine(Path.GetTempPath(), "ahweb-upload-" + Guid.NewGuid());

    /// <summary>
    /// /rt/delegate returns this handler, and /rt/transfer hands control to it. Both tests expect
    /// the body "transferred".
    /// </summary>
    private sealed class Transferred : IHttpHandler
    {
        public void ProcessRequest(AhHttpContext context) => context.Response.Write("transferred");
    }

    /// <summary>
    /// Registration is static, so each handler is added once no matter how many test instances
    /// xUnit creates.
    /// </summary>
    static WebRuntimeTests()
    {
        DynamicHttpHandling.AddHandler(a => a.Url == "/rt/hello", new Handler((AhHttpContext c) => c.Response.Write("Hello " + c.Request.QueryString["name"])));
        DynamicHttpHandling.AddHandler(a => a.Url == "/rt/async", new Handler(async (AhHttpContext c) =>
        {
            await Task.Yield();
            c.Response.Write("async");
        }));
        // This overload picks the handler itself and yields null for any other URL. The first test
        // expects /rt/none to reach the fixture's 404 fallthrough.
        DynamicHttpHandling.AddHandler(a => a.Url == "/rt/delegate" ? new Transferred() : null!);
        // The test expects both the status code 418 and the message "teapot" as the body.
        DynamicHttpHandling.AddHandler(a => a.Url == "/rt/teapot", new Handler((AhHttpContext c) => throw new HttpException(418, "teapot")));
        // A plain exception, which the test expects to become a 500.
        DynamicHttpHandling.AddHandler(a => a.Url == "/rt/boom", new Handler((AhHttpContext c) => throw new InvalidOperationException("boom")));
        DynamicHttpHandling.AddHandler(a => a.Url == "/rt/cleared", new Handler((AhHttpContext c) =>
        {
            c.Response.StatusCode = 202;
            c.Response.Write("own answer");
            // The error is cleared before the throw. The test expects the handler's own 202 and
            // body to survive instead of a 500.
            c.Server.ClearError();
            throw new InvalidOperationException("ignored");
        }));
        DynamicHttpHandling.AddHandler(a => a.Url == "/rt/transfer", new Handler((AhHttpContext c) =>
        {
            // "lost" is written before the transfer, and the test expects only "transferred", so
            // the earlier output must be discarded.
            c.Response.Write("lost");
            c.Server.Transfer(new Transferred(), false);
        }));
        DynamicHttpHandling.AddHandler(a => a.Url == "/rt/background", new Handler((AhHttpContext c) =>
        {
            // The path is read while the request is live. The work item runs later and reports
            // this path to backgroundRan.
            var path = c.Request.Path;
            AhHostingEnvironment.QueueBackgroundWorkItem(async ct =>
            {
                // The delay lets the response finish first. The token lets the host cancel the
                // item when it stops.
                await Task.Delay(50, ct);
                backgroundRan.TrySetResult(path);
            });
            c.Response.Write("queued");
        }));
        DynamicHttpHandling.AddHandler(a => a.Url == "/rt/cached", new Handler((AhHttpContext c) =>
        {
            // EnableCaching gets a fixed last-modified time and the ETag "v1". When it returns
            // true, nothing is written and the client sees a 304; otherwise the body is "fresh".
            if (!c.EnableCaching(new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc), "\"v1\""))
                c.Response.Write("fresh");
        }));
        DynamicHttpHandling.AddHandler(a => a.Url == "/rt/compressed", new Handler((AhHttpContext c) =>
        {
            // The using disposes the stream when the handler returns, which ends the compressed
            // output.
            using var stream = c.GetOutputStreamWithCompression();
            stream.Write(Encoding.UTF8.GetBytes(new string('z', 1000)));
        }));
        DynamicHttpHandling.AddHandler(a => a.Url == "/rt/echo", new Handler((AhHttpContext c) =>
        {
            var r = c.Request;
            // Only the multipart post carries "upload"; the form post leaves "file=" empty.
            if (r.Files["upload"] is { } file)
                file.SaveAs(uploadPath);
            c.Response.Cookies.Add(new AhHttpCookie("answer", "42"));
            // One line echoes the method, query, form, cookie, header and file name. For example,
            // a POST to ?q=1 with f=two, cookie c=three and X-Test four gives "POST q=1 f=two
            // c=three h=four file=".
            c.Response.Write($"{r.HttpMethod} q={r.QueryString["q"]} f={r.Form["f"]} c={r.Cookies["c"]?.Value} h={r.Headers["X-Test"]} file={r.Files["upload"]?.FileName}");
        }));
        DynamicHttpHandling.AddHandler(a => a.Url == "/rt/shim", new Handler((AhHttpContext c) =>
        {
            // Uses only the System.Web static APIs, so the test can check that the auth cookie, a
            // header set through HttpContext.Current and the background item all reach the current
            // request.
            System.Web.Security.FormsAuthentication.SetAuthCookie("shim-user", false);
            System.Web.HttpContext.Current.Response.Headers["X-Shim"] = "set";
            System.Web.Hosting.HostingEnvironment.QueueBackgroundWorkItem(_ => shimBackgroundRan.TrySetResult());
            c.Response.Write((System.Web.HttpContext.Current.NativeContext == c.NativeContext) + " " + System.Web.HttpContext.Current.Request.UserHostAddress);
        }));
        DynamicHttpHandling.AddHandler(a => a.Url == "/rt/headers", new Handler((AhHttpContext c) =>
        {
            var headers = c.Response.Headers;
            // The header collection is fetched before ContentType is set. The body then shows
            // whether ContentType is visible through Headers.
            headers["X-Set"] = "1";
            c.Response.ContentType = "text/x-test";
            c.Response.Write(c.Response.Headers["Content-Type"]);
        }));
        // The test expects a 302 status with Location set to "/rt/hello".
        DynamicHttpHandling.AddHandler(a => a.Url == "/rt/redirect", new Handler((AhHttpContext c) => c.Response.Redirect("/rt/hello")));
        DynamicHttpHandling.AddHandler(a => a.Url == "/rt/file", new Handler(async (AhHttpContext c) =>
        {
            // The text written before the stream is sent must not appear. The test expects only
            // "file body", with a.txt as the attachment name.
            c.Response.Write("lost");
            await c.Response.TransmitStreamAsync(new MemoryStream("file body"u8.ToArray()), "a.txt", "text/plain");
        }));
    }

    private HttpClient Client => fixture.Client;

    [Fact]
    public async Task RegisteredHandlersAnswerAndOtherPathsFallThrough()
    {
        var hello = await this.Client.GetAsync("/rt/hello?name=x");
        Assert.Equal("Hello x", await hello.Content.ReadAsStringAsync());
        // 7 is the length of "Hello x", so Content-Length is set for handler output.
        Assert.Equal(7, hello.Content.Headers.ContentLength);
        Assert.Equal("async", await this.Client.GetStringAsync("/rt/async"));
        Assert.Equal("transferred", await this.Client.GetStringAsync("/rt/delegate"));

        var none = await this.Client.GetAsync("/rt/none");
        Assert.Equal(HttpStatusCode.NotFound, none.StatusCode);
        Assert.Equal("fallthrough", await none.Content.ReadAsStringAsync());
        // The library adds no Cache-Control header to a request it hands on.
        Assert.Null(none.Headers.CacheControl);
    }

    [Fact]
    public async Task ErrorsBecomeStatusCodesUnlessCleared()
    {
        var teapot = await this.Client.GetAsync("/rt/teapot");
        Assert.Equal(418, (int)teapot.StatusCode);
        Assert.Equal("teapot", await teapot.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.InternalServerError, (await this.Client.GetAsync("/rt/boom")).StatusCode);

        var cleared = await this.Client.GetAsync("/rt/cleared");
        Assert.Equal(HttpStatusCode.Accepted, cleared.StatusCode);
        Assert.Equal("own answer", await cleared.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task TransferRunsTheTargetHandler()
    {
        Assert.Equal("transferred", await this.Client.GetStringAsync("/rt/transfer"));
    }

    [Fact]
    public async Task AjaxMethodAnswersJsonAtItsUrl()
    {
        var url = Ajax.GetUrl(typeof(RuntimeAjax).GetMethod(nameof(RuntimeAjax.Add))!);
        // Only the prefix is checked, because the rest of the URL depends on the method.
        Assert.StartsWith("/0x44/", url);
        var response = await this.Client.GetAsync(url + "?a=2&b=3");
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // 2 + 3 comes back as the JSON number "5".
        Assert.Equal("application/json", response.Content.Headers.ContentType?.MediaType);
        Assert.Equal("5", await response.Content.ReadAsStringAsync());

        var asyncUrl = Ajax.GetUrl(typeof(RuntimeAjax).GetMethod(nameof(RuntimeAjax.AddAsync))!);
        Assert.Equal("7", await this.Client.GetStringAsync(asyncUrl + "?a=3&b=4"));
    }

    [Fact]
    public async Task BackgroundWorkRunsAfterTheResponse()
    {
        Assert.Equal("queued", await this.Client.GetStringAsync("/rt/background"));
        // The 10-second limit makes a work item that never runs fail the test instead of hanging
        // it.
        Assert.Equal("/rt/background", await backgroundRan.Task.WaitAsync(TimeSpan.FromSeconds(10)));
    }

    [Fact]
    public async Task SystemWebShimSeesTheCurrentRequest()
    {
        // TestServer.SendAsync is used so the Host header and remote IP can be set on the context
        // directly.
        var response = await fixture.Host.GetTestServer().SendAsync(c =>
        {
            c.Request.Path = "/rt/shim";
            c.Request.Headers.Host = "shim.test";
            c.Connection.RemoteIpAddress = IPAddress.Loopback;
        });
        Assert.Equal("True 127.0.0.1", await new StreamReader(response.Response.Body).ReadToEndAsync());
        Assert.Contains(response.Response.Headers.SetCookie, c => c!.StartsWith(".AHWEBAUTH="));
        Assert.Equal("set", response.Response.Headers["X-Shim"]);
        await shimBackgroundRan.Task.WaitAsync(TimeSpan.FromSeconds(10));
        // Outside a request, the shim's current context is null.
        Assert.Null(System.Web.HttpContext.Current);
    }

    [Fact]
    public async Task CachingAnswers304AndCompressionFollowsAcceptEncoding()
    {
        var fresh = await this.Client.GetAsync("/rt/cached");
        Assert.Equal("fresh", await fresh.Content.ReadAsStringAsync());
        Assert.Equal("\"v1\"", fresh.Headers.ETag?.Tag);

        using var byTag = new HttpRequestMessage(HttpMethod.Get, "/rt/cached") { Headers = { { "If-None-Match", "\"v1\"" } } };
        Assert.Equal(HttpStatusCode.NotModified, (await this.Client.SendAsync(byTag)).StatusCode);
        // The header's date is UTC whatever the server's own time zone, here one behind UTC.
        var zone = Environment.GetEnvironmentVariable("TZ");
        Environment.SetEnvironmentVariable("TZ", "Etc/GMT+5");
        // Clearing the cache makes TimeZoneInfo.Local reread TZ; without it, the old zone would
        // stay in use.
        TimeZoneInfo.ClearCachedData();
        try
        {
            // Thirty seconds after the fixed last-modified time still counts as not modified.
            using var byDate = new HttpRequestMessage(HttpMethod.Get, "/rt/cached") { Headers = { { "If-Modified-Since", "Thu, 01 Jan 2026 00:00:30 GMT" } } };
            Assert.Equal(HttpStatusCode.NotModified, (await this.Client.SendAsync(byDate)).StatusCode);
        }
        finally
        {
            // Restores the variable, or removes it if it was null. Clearing again gives later
            // tests the original zone.
            Environment.SetEnvironmentVariable("TZ", zone);
            TimeZoneInfo.ClearCachedData();
        }

        using var gzip = new HttpRequestMessage(HttpMethod.Get, "/rt/compressed") { Headers = { { "Accept-Encoding", "gzip" } } };
        var compressed = await this.Client.SendAsync(gzip);
        Assert.Equal(["gzip"], compressed.Content.Headers.ContentEncoding);
        using var reader = new StreamReader(new GZipStream(await compressed.Content.ReadAsStreamAsync(), CompressionMode.Decompress));
        Assert.Equal(new string('z', 1000), await reader.ReadToEndAsync());

        var plain = await this.Client.GetAsync("/rt/compressed");
        // Without Accept-Encoding, the same handler sends all 1000 characters uncompressed.
        Assert.Empty(plain.Content.Headers.ContentEncoding);
        Assert.Equal(1000, (await plain.Content.ReadAsStringAsync()).Length);
    }

    [Fact]
    public async Task RequestAndResponsePlumbing()
    {
        using var form = new HttpRequestMessage(HttpMethod.Post, "/rt/echo?q=1")
        {
            Content = new FormUrlEncodedContent([new("f", "two")]),
            Headers = { { "Cookie", "c=three" }, { "X-Test", "four" } }
        };
        var response = await this.Client.SendAsync(form);
        Assert.Equal("POST q=1 f=two c=three h=four file=", await response.Content.ReadAsStringAsync());
        Assert.Contains(response.Headers.GetValues("Set-Cookie"), c => c.StartsWith("answer=42"));

        var multipart = new MultipartFormDataContent { { new ByteArrayContent("file body"u8.ToArray()), "upload", "a.txt" } };
        var upload = await this.Client.PostAsync("/rt/echo", multipart);
        Assert.EndsWith("file=a.txt", await upload.Content.ReadAsStringAsync());
        // SaveAs wrote the uploaded bytes to uploadPath, which is then deleted.
        Assert.Equal("file body", await File.ReadAllTextAsync(uploadPath));
        File.Delete(uploadPath);

        var file = await this.Client.GetAsync("/rt/file");
        Assert.Equal("file body", await file.Content.ReadAsStringAsync());
        // The quotes are trimmed because the file name in Content-Disposition can be quoted.
        Assert.Equal("a.txt", file.Content.Headers.ContentDisposition?.FileName?.Trim('"'));

        var headers = await this.Client.GetAsync("/rt/headers");
        Assert.Equal(["1"], headers.Headers.GetValues("X-Set"));
        Assert.Equal("text/x-test", await headers.Content.ReadAsStringAsync());

        var redirect = await this.Client.GetAsync("/rt/redirect");
        Assert.Equal(HttpStatusCode.Redirect, redirect.StatusCode);
        Assert.Equal("/rt/hello", redirect.Headers.Location?.OriginalString);
    }

    [Fact]
    public async Task HostStopsWhileBackgroundWorkIsCancelledOrStuck()
    {
        // A bare host with only the background queue, separate from the shared fixture.
        using var host = await new HostBuilder().ConfigureServices(s => s.AddBackgroundTaskQueue()).StartAsync();
        var queue = host.Services.GetRequiredService<IBackgroundTaskQueue>();
        // The first item ends when its token is cancelled; the second ignores the token and never
        // ends.
        queue.QueueWorkItem(ct => Task.Delay(Timeout.Infinite, ct));
        queue.QueueWorkItem(_ => Task.Delay(Timeout.Infinite));
        using var shutdownTimeout = new CancellationTokenSource(TimeSpan.FromMilliseconds(500));
        // Stop gets 500 ms. The outer 10-second limit fails the test if stopping waits on the
        // stuck item.
        await host.StopAsync(shutdownTimeout.Token).WaitAsync(TimeSpan.FromSeconds(10));
    }

    [Fact]
    public void MachineKeyAndEncryptionKeyRoundTrip()
    {
        var data = "protect me"u8.ToArray();
        var protectedData = AhMachineKey.Protect(data, "test");
        Assert.NotEqual(data, protectedData);
        Assert.Equal(data, AhMachineKey.Unprotect(protectedData, "test"));
        // Data protected under the purpose "test" must not unprotect under a different purpose.
        Assert.ThrowsAny<Exception>(() => AhMachineKey.Unprotect(protectedData, "other"));
        Assert.Equal(data, EncryptionKey.Unprotect(EncryptionKey.Protect(data)));
    }
}
