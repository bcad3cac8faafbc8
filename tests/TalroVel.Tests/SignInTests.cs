/*
 * Tests forms-style sign-in cookies and anti-CSRF tokens through small inline handlers on /auth/
 * URLs. The static constructor adds the handlers once. Each test then sends requests with or
 * without the auth cookie and token, and reads the outcome from the body or the status code.
 * Cookies are read from Set-Cookie and sent back by hand in the Cookie header.
 */
using System.Net;
using Privobex.Web;
using Privobex.Web.Handlers;
using Privobex.Web.Security;
using Xunit;

namespace TalroVel.Tests;

/// <summary>
/// An Ajax method with no extra attributes, used to show that Ajax calls need the anti-CSRF token
/// too.
/// </summary>
public static class GuardedAjax
{
    [AjaxMethod]
    public static string Secret() => "secret";
}

[Collection("Web")]
public class SignInTests(WebHostFixture fixture)
{
    static SignInTests()
    {
        DynamicHttpHandling.AddHandler(a => a.Url == "/auth/signin", new Handler((AhHttpContext c) => AhAuthentication.SetAuthCookie(c.Request.QueryString["name"]!, false)));
        DynamicHttpHandling.AddHandler(a => a.Url == "/auth/signout", new Handler((AhHttpContext c) => AhAuthentication.SignOut()));
        // Prints the signed-in name or "nobody", which is how the tests see whether a cookie was
        // accepted.
        DynamicHttpHandling.AddHandler(a => a.Url == "/auth/whoami", new Handler((AhHttpContext c) => c.Response.Write(c.User?.Identity?.Name ?? "nobody")));
        // Writes the encrypted form of the token the pipeline put in Items for this request, so
        // the token belongs to whoever made the request.
        DynamicHttpHandling.AddHandler(a => a.Url == "/auth/token", new Handler((AhHttpContext c) => c.Response.Write(AntiCsrfContext.EncryptToken((AntiCsrfToken)c.Items[AntiCsrfContext.TokenName]!))));
        DynamicHttpHandling.AddHandler(a => a.Url == "/auth/post", new Handler((AhHttpContext c) =>
        {
            // The tests expect 403 from here when the posted token is missing, malformed or
            // belongs to another user.
            AntiCsrfContext.Validate(c);
            c.Response.Write("accepted");
        }));
    }

    private HttpClient Client => fixture.Client;
    private static string CookieName => AhAuthentication.FormsCookieName;

    private async Task<HttpResponseMessage> SendAsync(string url, string? cookie = null, HttpContent? content = null, string? token = null)
    {
        // The method is POST when content is given and GET otherwise; disposing the request also
        // disposes its content.
        using var request = new HttpRequestMessage(content is null ? HttpMethod.Get : HttpMethod.Post, url) { Content = content };
        if (cookie is not null)
            request.Headers.Add("Cookie", $"{CookieName}={cookie}");
        if (token is not null)
            request.Headers.Add(AntiCsrfContext.TokenName, token);
        return await this.Client.SendAsync(request);
    }

    private static string? GetCookie(HttpResponseMessage response)
    {
        // Takes the first Set-Cookie header that sets the auth cookie; the result is null if the
        // response sets none.
        var header = response.Headers.TryGetValues("Set-Cookie", out var values) ? values.FirstOrDefault(v => v.StartsWith(CookieName + "=")) : null;
        // Cuts off "name=" and everything from the first semicolon, leaving only the value.
        return header?[(CookieName.Length + 1)..].Split(';')[0];
    }

    [Fact]
    public async Task SignInCookieGivesTheUserUntilSignOutExpiryOrTampering()
    {
        var cookie = GetCookie(await this.SendAsync("/auth/signin?name=bob"));
        Assert.False(string.IsNullOrEmpty(cookie));
        Assert.Equal("bob", await (await this.SendAsync("/auth/whoami", cookie)).Content.ReadAsStringAsync());
        Assert.Equal("nobody", await (await this.SendAsync("/auth/whoami")).Content.ReadAsStringAsync());

        var signOut = await this.SendAsync("/auth/signout", cookie);
        // Sign-out answers with the auth cookie set to an empty value.
        Assert.Contains(signOut.Headers.GetValues("Set-Cookie"), v => v.StartsWith(CookieName + "=;") && v.Contains("1999"));

        // Swapping the first character between A and B keeps the length; the altered cookie must
        // not authenticate.
        var tampered = (cookie![0] == 'A' ? "B" : "A") + cookie[1..];
        Assert.Equal("nobody", await (await this.SendAsync("/auth/whoami", tampered)).Content.ReadAsStringAsync());

        // Issued two hours ago and expired one hour ago: a properly encrypted but expired ticket
        // is ignored.
        var expired = AhAuthentication.Encrypt(new AhAuthenticationTicket(2, "bob", DateTime.UtcNow.AddHours(-2), DateTime.UtcNow.AddHours(-1), false));
        Assert.Equal("nobody", await (await this.SendAsync("/auth/whoami", expired)).Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task OldTicketIsRenewedAndFreshOneIsNot()
    {
        // Issued 20 minutes ago with 10 minutes left; the test expects the response to carry a
        // renewed cookie.
        var old = AhAuthentication.Encrypt(new AhAuthenticationTicket(2, "ann", DateTime.UtcNow.AddMinutes(-20), DateTime.UtcNow.AddMinutes(10), false));
        var renewed = await this.SendAsync("/auth/whoami", old);
        Assert.Equal("ann", await renewed.Content.ReadAsStringAsync());
        Assert.NotNull(GetCookie(renewed));

        // A ticket created just now gets no new cookie.
        var fresh = AhAuthentication.Encrypt(new AhAuthenticationTicket("ann", false, 30));
        Assert.Null(GetCookie(await this.SendAsync("/auth/whoami", fresh)));
    }

    [Fact]
    public async Task AntiCsrfTokenIsRequiredAndTiedToTheUser()
    {
        var anonymousToken = await (await this.SendAsync("/auth/token")).Content.ReadAsStringAsync();
        // A factory, because each request disposes its content and every post needs a new
        // instance.
        var form = () => new FormUrlEncodedContent([new(AntiCsrfContext.TokenName, anonymousToken)]);
        Assert.Equal("accepted", await (await this.SendAsync("/auth/post", content: form())).Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.Forbidden, (await this.SendAsync("/auth/post", content: new FormUrlEncodedContent([]))).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await this.SendAsync("/auth/post", content: new FormUrlEncodedContent([new(AntiCsrfContext.TokenName, "zz")]))).StatusCode);

        var bob = GetCookie(await this.SendAsync("/auth/signin?name=bob"));
        // The anonymous token sent with bob's cookie is refused, which ties tokens to the user.
        Assert.Equal(HttpStatusCode.Forbidden, (await this.SendAsync("/auth/post", bob, form())).StatusCode);
        var bobsToken = await (await this.SendAsync("/auth/token", bob)).Content.ReadAsStringAsync();
        // Bob's token sent without his cookie is refused as well.
        Assert.Equal(HttpStatusCode.Forbidden, (await this.SendAsync("/auth/post", content: new FormUrlEncodedContent([new(AntiCsrfContext.TokenName, bobsToken)]))).StatusCode);

        var url = Ajax.GetUrl(typeof(GuardedAjax).GetMethod(nameof(GuardedAjax.Secret))!);
        // An Ajax GET with no token header is refused.
        Assert.Equal(HttpStatusCode.Forbidden, (await this.SendAsync(url)).StatusCode);
        var allowed = await this.SendAsync(url, token: anonymousToken);
        // The method's string result comes back serialized as a JSON string, quotes included.
        Assert.Equal("\"secret\"", await allowed.Content.ReadAsStringAsync());
    }
}
