/*
 * Serves ShopApi's public static methods as a JSON API. The handler decides which methods exist,
 * and what help text they have, from rows in a StoredProcs table. API keys are looked up by name,
 * and each key's ApiKey object is stored as persisted-object XML. The tests give a key in a
 * header, in the query string, in a JSON body field or in a form field. They check that missing,
 * unknown or limited keys and other HTTP verbs are refused, and that each request is logged with
 * its bodies and remote address. The database and the request log are static, so the data persists
 * across tests and the checks filter or loosen to match.
 */
using System.Collections.Concurrent;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Text;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.TestHost;
using Privobex.Data;
using Privobex.Serialization;
using Privobex.Stubs;
using Privobex.Web.Handlers;
using Privobex.Web.Handlers.Api;
using Xunit;

namespace TalroVel.Tests;

public sealed class TestApiKey : ApiKey
{
}

/// <summary>The database layer's API methods, written as a generated layer would be.</summary>
public static class ShopApi
{
    /// <summary>
    /// One database serves every request in every test, so rows added by one test remain for the
    /// others.
    /// </summary>
    internal static readonly InMemoryDatabase Database = CreateDatabase();

    /// <summary>
    /// These two empty classes are only passed to NativeApiData as its output and table types.
    /// </summary>
    public sealed class Outputs
    {
    }
    public sealed class Tables
    {
    }

    public static IList<Product> Products_GetAll()
    {
        // Each call makes its own ShopDb over the shared database and disposes it afterwards.
        using var db = new ShopDb(Database);
        return db.Products_GetAll().ToList();
    }
    public static int Products_Add(string name, decimal? price)
    {
        using var db = new ShopDb(Database);
        return db.Products_Add(name, price);
    }
    /// <summary>
    /// Marked "Y" in the Internal_Indicator column below, so the API answers 404 for it and leaves
    /// it out of the help page.
    /// </summary>
    public static void Products_Purge()
    {
    }

    internal static IList<StoredProcInfo> StoredProcs_GetAll()
    {
        using var db = new ShopDb(Database);
        return db.StoredProcs_GetAll();
    }

    private static InMemoryDatabase CreateDatabase()
    {
        var db = DataTests.CreateDatabase();
        var procs = db.Data.Tables.Add("StoredProcs");
        foreach (var column in new[] { "StoredProc_Name", "Internal_Indicator", "Description_Text", "Remarks_Text", "OutputPropertyNames_Csv" })
            procs.Columns.Add(column, typeof(string));
        // The remarks hold a second line indented with a tab, and the help page renders that line
        // in a pre block with class "code".
        procs.Rows.Add("Products_GetAll", "N", "Lists the products.", "Line one\n\tcode()", DBNull.Value);
        procs.Rows.Add("Products_Add", "N", "Adds a product.", DBNull.Value, DBNull.Value);
        procs.Rows.Add("Products_Purge", "Y", "Internal only.", DBNull.Value, DBNull.Value);

        // Returns a copy, so the caller gets its own table and the stored one is left as it is.
        db.AddProcedure("StoredProcs_GetAll", (data, p) => [data.Tables["StoredProcs"]!.Copy()]);
        return db;
    }
}

public sealed class ShopJsonApi : JsonApiHandlerBase
{
    private sealed record KeyData(string ApiKey_Configuration) : IApiKeyData;

    /// <summary>
    /// A concurrent queue, because requests from several tests are logged into it and it is never
    /// cleared.
    /// </summary>
    public static readonly ConcurrentQueue<LogRequestInput> Requests = new();
    /// <summary>
    /// Both keys hold a serialized ApiKey. Only "good" allows the native API; "limited" is found
    /// but is answered 403 with a fixed message.
    /// </summary>
    private static readonly Dictionary<string, IApiKeyData> keys = new()
    {
        ["good"] = new KeyData(Persistence.SerializeToPersistedObjectXml(new TestApiKey { AllowNativeApi = true })),
        ["limited"] = new KeyData(Persistence.SerializeToPersistedObjectXml(new TestApiKey { AllowNativeApi = false }))
    };

    protected override NativeApiData GetNativeApiData() => new(typeof(ShopApi.Outputs), typeof(ShopApi.Tables), ShopApi.StoredProcs_GetAll());
    protected override bool TryGetApiKey(string name, [MaybeNullWhen(false)] out IApiKeyData key) => keys.TryGetValue(name, out key);
    protected override Task LogRequestAsync(LogRequestInput request)
    {
        Requests.Enqueue(request);
        return Task.CompletedTask;
    }
}

[Collection("Web")]
public class JsonApiTests(WebHostFixture fixture)
{
    /// <summary>
    /// Creates a new ShopJsonApi for every request whose URL starts with /api/json.
    /// </summary>
    static JsonApiTests() => DynamicHttpHandling.AddHandler(a => a.Url.StartsWith("/api/json"), a => new ShopJsonApi());

    private HttpClient Client => fixture.Client;

    private Task<HttpResponseMessage> SendAsync(HttpMethod method, string url, string? header = null, HttpContent? content = null)
    {
        var request = new HttpRequestMessage(method, url) { Content = content };
        if (header is not null)
            request.Headers.Add(header.Split(':')[0], header.Split(':')[1]);
        return this.Client.SendAsync(request);
    }

    [Fact]
    public async Task ValidKeyRunsTheMethodWhereverItIsGiven()
    {
        var byHeader = await this.SendAsync(HttpMethod.Get, "/api/json/Products_GetAll", "X-ApiKey:good");
        Assert.Equal("application/json", byHeader.Content.Headers.ContentType?.MediaType);
        Assert.StartsWith("[{\"Id\":1,\"Name\":\"Apple\",\"Active\":true,\"Price\":1.5}", await byHeader.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.OK, (await this.SendAsync(HttpMethod.Get, "/api/json/Products_GetAll", "X-TestApp-ApiKey:good")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await this.Client.GetAsync("/api/json/Products_GetAll?key=good")).StatusCode);

        var body = new StringContent("{\"API_Key\":\"good\",\"name\":\"Fig\",\"price\":2}", Encoding.UTF8, "application/json");
        var added = await this.SendAsync(HttpMethod.Post, "/api/json/Products_Add", content: body);
        Assert.Equal(HttpStatusCode.OK, added.StatusCode);
        // Other tests add products to the shared database too, so only id greater than 1 is
        // checked, not an exact id.
        Assert.True(int.Parse(await added.Content.ReadAsStringAsync()) > 1);

        // A price that cannot be parsed as a decimal is refused with 400 before the method runs.
        var bad = await this.Client.GetAsync("/api/json/Products_Add?key=good&name=x&price=abc");
        Assert.Equal(HttpStatusCode.BadRequest, bad.StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await this.Client.GetAsync("/api/json/Products_Purge?key=good")).StatusCode);

        var help = await (await this.Client.GetAsync("/api/json?key=good")).Content.ReadAsStringAsync();
        Assert.Contains("<h2>Products_GetAll</h2>", help);
        Assert.Contains("<pre class=\"code\">code()</pre>", help);
        Assert.DoesNotContain("Products_Purge", help);
    }

    [Fact]
    public async Task MissingOrWeakKeysAndOtherVerbsAreRefused()
    {
        Assert.Equal(HttpStatusCode.Forbidden, (await this.Client.GetAsync("/api/json/Products_GetAll")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await this.Client.GetAsync("/api/json/Products_GetAll?key=nobody")).StatusCode);

        var limited = await this.Client.GetAsync("/api/json/Products_GetAll?key=limited");
        Assert.Equal(HttpStatusCode.Forbidden, limited.StatusCode);
        Assert.Equal("Use of the native API is forbidden with the specified API key.", await limited.Content.ReadAsStringAsync());

        var put = await this.SendAsync(HttpMethod.Put, "/api/json/Products_GetAll?key=good");
        Assert.Equal(HttpStatusCode.MethodNotAllowed, put.StatusCode);
        Assert.Equal(["GET", "POST"], put.Content.Headers.Allow);
    }

    [Fact]
    public async Task RequestIsLoggedWithItsBodyAndRemoteAddress()
    {
        // The test server is called directly so the request can set its Host and remote IP
        // address.
        var context = await fixture.Host.GetTestServer().SendAsync(c =>
        {
            c.Request.Method = "POST";
            c.Request.Path = "/api/json/Products_GetAll";
            c.Request.Headers.Host = "api.test";
            c.Request.ContentType = "application/json";
            c.Request.Body = new MemoryStream("{\"API_Key\":\"good\",\"ignored\":1}"u8.ToArray());
            c.Connection.RemoteIpAddress = IPAddress.Loopback;
        });
        Assert.Equal(200, context.Response.StatusCode);

        // Only one logged request may match this method and URL; requests from other tests in the
        // queue are filtered out.
        var logged = Assert.Single(ShopJsonApi.Requests, r => r.RequestMethod == "POST" && r.RequestUrl.EndsWith("/api/json/Products_GetAll"));
        Assert.Equal("good", logged.KeyText);
        Assert.Equal("127.0.0.1", logged.RequestIPAddress);
        // The body is logged exactly as it was sent, including the field the method does not use.
        Assert.Equal("{\"API_Key\":\"good\",\"ignored\":1}", Encoding.UTF8.GetString(logged.RequestBody!));
        Assert.StartsWith("[{\"Id\":1", Encoding.UTF8.GetString(logged.ResponseBody!));

        const string form = "key=good&customer=cy&qty=6";
        await this.Client.PostAsync("/api/json/Products_GetAll", new StringContent(form, Encoding.UTF8, "application/x-www-form-urlencoded"));
        // For a form post the key is read from the form fields, and the raw form text is logged as
        // the body.
        Assert.Contains(ShopJsonApi.Requests, r => r.KeyText == "good" && Encoding.UTF8.GetString(r.RequestBody ?? []) == form);
    }
}
