/*
 * Issues, reads and clears the forms authentication cookie. Encrypt writes the ticket fields in a
 * fixed binary order, protects the bytes through EncryptionKey and turns them to text with
 * AH.FormatHex. Decrypt undoes each step in reverse and must read the fields in the same order.
 * GetAuthCookie builds a 30-minute ticket and wraps it in an HttpOnly cookie, which SetAuthCookie
 * adds to the current response; SignOut overwrites it with an empty, already expired cookie.
 * RenewTicketIfOld slides a ticket forward once half of its lifetime has passed.
 */
using System.IO;
using Microsoft.AspNetCore.DataProtection;

#nullable enable

namespace Privobex.Web.Security;

public static class AhAuthentication
{
    public const string FormsCookiePath = "/";

    /// <summary>
    /// Example: an ApplicationName of "Shop" gives ".ShopWEBAUTH", and a null name gives
    /// ".AHWEBAUTH".
    /// </summary>
    public static string FormsCookieName => "." + (TalroVel.ApplicationName ?? "AH") + "WEBAUTH";

    public static string? CookieDomain => string.Empty;

    public static bool RequireSSL => false;

    public static TimeSpan Timeout => new TimeSpan(0, 30, 0);

    public static string Encrypt(AhAuthenticationTicket ticket)
    {
        ArgumentNullException.ThrowIfNull(ticket, nameof(ticket));

        using var ms = new MemoryStream();
        // The writer is disposed in its own block so its output is flushed before ms.ToArray reads
        // it; leaveOpen keeps ms open for that read.
        using (var writer = new BinaryWriter(ms, System.Text.Encoding.UTF8, leaveOpen: true))
        {
            // This field order is the stored format, and Decrypt reads it back identically. Null
            // strings are written as empty, so they come back as empty strings.
            writer.Write(ticket.Version);
            writer.Write(ticket.Name ?? string.Empty);
            writer.Write(ticket.IsPersistent);
            // Raw ticks are stored without a kind. Decrypt labels them UTC, which holds because
            // the ticket constructor converts both times to UTC.
            writer.Write(ticket.IssueDate.Ticks);
            writer.Write(ticket.Expiration.Ticks);
            writer.Write(ticket.UserData ?? string.Empty);
            writer.Write(ticket.CookiePath ?? string.Empty);
        }

        byte[] protectedData = EncryptionKey.Protect(ms.ToArray());
        return AH.FormatHex(protectedData);
    }

    public static AhAuthenticationTicket? Decrypt(string encryptedTicket)
    {
        // An empty string also raises ArgumentNullException.
        if (string.IsNullOrEmpty(encryptedTicket))
        {
            throw new ArgumentNullException(nameof(encryptedTicket));
        }

        byte[] protectedData = AH.ParseHex(encryptedTicket);
        byte[] unprotectedData = EncryptionKey.Unprotect(protectedData);

        using var ms = new MemoryStream(unprotectedData, writable: false);
        using var reader = new BinaryReader(ms, System.Text.Encoding.UTF8);

        int version = reader.ReadInt32();
        string? name = reader.ReadString();
        bool isPersistent = reader.ReadBoolean();
        DateTime issueDate = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
        DateTime expiration = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
        string? userData = reader.ReadString();
        string? cookiePath = reader.ReadString();

        return new AhAuthenticationTicket(version, name, issueDate, expiration, isPersistent, userData, cookiePath);
    }

    [return: System.Diagnostics.CodeAnalysis.NotNullIfNotNull("tOld")]
    public static AhAuthenticationTicket? RenewTicketIfOld(AhAuthenticationTicket? tOld)
    {
        if (tOld == null)
        {
            return null;
        }

        DateTime utcNow = DateTime.UtcNow;
        var curTimeSpan = utcNow - tOld.IssueDate;
        var expTimeSpan = tOld.Expiration - utcNow;

        // Example: a ticket issued at 10:00 expires at 10:30. At 10:10, 10 minutes have elapsed
        // and 20 remain, so the ticket is kept. At 10:20, the 20 elapsed minutes exceed the 10
        // remaining, so a copy issued at 10:20 and expiring at 10:50 is returned. At exactly
        // halfway, the ticket is renewed.
        if (expTimeSpan > curTimeSpan)
        {
            return tOld;
        }

        var ticketLife = tOld.Expiration - tOld.IssueDate;
        DateTime utcExpire = utcNow + ticketLife;

        return new AhAuthenticationTicket(
            version: tOld.Version,
            name: tOld.Name,
            issueDate: utcNow,
            expiration: utcExpire,
            isPersistent: tOld.IsPersistent,
            userData: tOld.UserData,
            cookiePath: tOld.CookiePath);
    }

    public static void SetAuthCookie(string userName, bool createPersistentCookie)
    {
        var authCookie = GetAuthCookie(userName, createPersistentCookie, FormsCookiePath);
        // With no current context, no cookie is added.
        AhHttpContext.Current?.Response.Cookies.Add(authCookie);
    }

    public static void SignOut()
    {
        // Adding an empty cookie with an expiry in the past asks the browser to delete its stored
        // copy.
        AhHttpContext.Current?.Response.Cookies.Remove(AhAuthentication.FormsCookieName);

        AhHttpContext.Current?.Response.Cookies.Add(
            new AhHttpCookie(AhAuthentication.FormsCookieName, string.Empty)
            {
                Expires = new DateTime(1999, 10, 12),
                HttpOnly = true,
                Secure = AhAuthentication.RequireSSL,
                Path = FormsCookiePath
            });
    }

    private static AhHttpCookie GetAuthCookie(string userName, bool createPersistentCookie, string strCookiePath)
    {
        userName ??= string.Empty;

        // A null or empty path falls back to the root path.
        if (strCookiePath == null || strCookiePath.Length < 1)
        {
            strCookiePath = FormsCookiePath;
        }

        var utcNow = DateTime.UtcNow;
        var utcExpire = utcNow + Timeout;

        var t = new AhAuthenticationTicket(
            version: 2,
            name: userName,
            issueDate: utcNow,
            expiration: utcExpire,
            isPersistent: createPersistentCookie,
            userData: string.Empty,
            cookiePath: strCookiePath);

        string strEncrTicket = AhAuthentication.Encrypt(t);
        if (strEncrTicket == null || strEncrTicket.Length < 1)
        {
            throw new HttpException("Unable to encrypt cookie ticket.");
        }

        var cookie = new AhHttpCookie(FormsCookieName, strEncrTicket)
        {
            HttpOnly = true,
            Path = strCookiePath,
            Secure = RequireSSL,
            Domain = AhAuthentication.CookieDomain
        };

        // Only persistent cookies get an expiry; the others stay session cookies, while the ticket
        // inside them still expires after Timeout.
        if (t.IsPersistent)
        {
            cookie.Expires = t.Expiration;
        }

        return cookie;
    }
}
