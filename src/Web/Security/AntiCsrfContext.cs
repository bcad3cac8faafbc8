#nullable enable
using Privobex.Web.Controls;

namespace Privobex.Web.Security;

/// <summary>
/// Guards requests against cross-site request forgery: each request carries a token, issued to
/// the signed-in user and protected with <see cref="EncryptionKey"/>, in a form field or header.
/// </summary>
public static class AntiCsrfContext
{
    /// <summary>
    /// The name of the form field and of the request header that carry the token; the request's
    /// own token is kept in <see cref="AhHttpContext.Items"/> under this name.
    /// </summary>
    public const string TokenName = "__AhAntiCsrf";

    /// <summary>
    /// Gets or sets a value indicating whether tokens are checked.
    /// </summary>
    public static bool EnableAntiCsrfTokenValidation { get; set; } = true;

    internal static string EncryptToken(AntiCsrfToken token)
    {
        ArgumentNullException.ThrowIfNull(token);
        return AH.FormatHex(EncryptionKey.Protect(TalroVel.UTF8Encoding.GetBytes(token.ToString())));
    }

    /// <summary>
    /// Returns a script that sends the request's token with every jQuery Ajax request, as the
    /// request header <see cref="TokenName"/>; null when validation is off or there is no token.
    /// </summary>
    public static ISimpleControl? CreateAjaxPreFilterControl(AhHttpContext? context)
    {
        if (!EnableAntiCsrfTokenValidation || context?.Items[TokenName] is not AntiCsrfToken token)
            return null;

        return new JavascriptBlock($"$.ajaxPrefilter(function(o,oo,xhr){{xhr.setRequestHeader({TalroVel.Util.JavaScript.ToJson(TokenName)},{TalroVel.Util.JavaScript.ToJson(EncryptToken(token))});}});");
    }

    /// <summary>
    /// Checks that the request carries a token issued to the current user.
    /// </summary>
    /// <exception cref="HttpException">403, when the token is missing, unreadable or another user's.</exception>
    public static void Validate(AhHttpContext context)
    {
        ArgumentNullException.ThrowIfNull(context);
        if (!EnableAntiCsrfTokenValidation)
            return;

        var text = context.Request.Form[TokenName] ?? context.Request.Headers[TokenName];
        if (string.IsNullOrEmpty(text))
            throw new HttpException(403, "The anti-forgery token is missing.");

        AntiCsrfToken? token;
        try
        {
            token = AntiCsrfToken.FromString(TalroVel.UTF8Encoding.GetString(EncryptionKey.Unprotect(AH.ParseHex(text))));
        }
        catch (Exception ex)
        {
            throw new HttpException(403, "The anti-forgery token is not valid.", ex);
        }

        if (token is null || token.User != (context.User?.Identity?.Name ?? string.Empty))
            throw new HttpException(403, "The anti-forgery token was not issued to this user.");
    }
}
