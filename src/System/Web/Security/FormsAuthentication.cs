/*
 * Builds, encrypts, decrypts and renews forms-authentication tickets and turns them into response
 * cookies. SetAuthCookie calls GetAuthCookie, which makes a ticket from fixed settings (root path,
 * 30-minute timeout, no SSL requirement), serializes and protects it through Encrypt, and wraps
 * the hex text in an HttpOnly cookie. Decrypt reads back the same fields in the same order, so the
 * two methods must change together. SignOut replaces the cookie with an empty, already expired
 * one.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using Privobex;
using Privobex.Web.Security;
using FormsAuthenticationTicket = Privobex.Web.Security.AhAuthenticationTicket;
namespace System.Web.Security
{
    public static class FormsAuthentication
    {
        public static string FormsCookiePath => "/";

        public static string FormsCookieName => ".AHWEBAUTH";

        public static string CookieDomain => string.Empty;

        public static bool RequireSSL => false;

        /// <summary>
        /// GetAuthCookie adds this to the issue time, so a ticket made at 12:00 UTC expires at
        /// 12:30.
        /// </summary>
        public static TimeSpan Timeout => new TimeSpan(0, 30, 0);

        public static string Encrypt(FormsAuthenticationTicket ticket)
        {
            if (ticket == null)
            {
                throw new ArgumentNullException("ticket");
            }
            using (MemoryStream data = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(data, Encoding.UTF8, true))
                {
                    // This field order is the wire format that Decrypt reads in the same sequence;
                    // adding or reordering a field makes every cookie already issued unreadable.
                    writer.Write(ticket.Version);
                    // Null strings are written as empty, so a decrypted ticket carries an empty
                    // name or user data rather than null.
                    writer.Write(ticket.Name ?? string.Empty);
                    writer.Write(ticket.IsPersistent);
                    // Dates are stored as raw ticks with no kind, and Decrypt rebuilds them as
                    // UTC, so tickets should be built from UTC times as GetAuthCookie and
                    // RenewTicketIfOld do.
                    writer.Write(ticket.IssueDate.Ticks);
                    writer.Write(ticket.Expiration.Ticks);
                    writer.Write(ticket.UserData ?? string.Empty);
                    writer.Write(ticket.CookiePath ?? string.Empty);
                }
                // The writer has been disposed and flushed by this point, so ToArray captures
                // every field.
                byte[] encryptedTicket = EncryptionKey.Protect(data.ToArray());
                return AH.FormatHex(encryptedTicket, false);
            }
        }

        public static FormsAuthenticationTicket Decrypt(string encryptedTicket)
        {
            // Empty text is rejected with the same exception as null.
            if (string.IsNullOrEmpty(encryptedTicket))
            {
                throw new ArgumentNullException("encryptedTicket");
            }
            using (var stream = new MemoryStream(EncryptionKey.Unprotect(AH.ParseHex(encryptedTicket)), false))
            {
                using var reader = new BinaryReader(stream, Encoding.UTF8);
                int version = reader.ReadInt32();
                string name = reader.ReadString();
                bool isPersistent = reader.ReadBoolean();
                var issueDate = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
                DateTime expiration = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
                string userData = reader.ReadString();
                string cookiePath = reader.ReadString();
                return new FormsAuthenticationTicket(version, name, issueDate, expiration, isPersistent, userData, cookiePath);
            }
        }

        public static FormsAuthenticationTicket RenewTicketIfOld(FormsAuthenticationTicket tOld)
        {
            if (tOld == null)
            {
                return null;
            }
            DateTime utcNow = DateTime.UtcNow;
            TimeSpan curTimeSpan = utcNow - tOld.IssueDate;
            TimeSpan expTimeSpan = tOld.Expiration - utcNow;
            // Renews only once at least half the lifetime has passed: for a ticket from 10:00 to
            // 10:30, a check at 10:10 finds 20 minutes left against 10 elapsed and returns the old
            // ticket, while at 10:15 or 10:20 it renews.
            if (expTimeSpan > curTimeSpan)
            {
                return tOld;
            }
            TimeSpan ticketLife = tOld.Expiration - tOld.IssueDate;
            // The new ticket keeps the original length, so the 10:00–10:30 ticket renewed at 10:20
            // runs from 10:20 to 10:50; it still has to be encrypted and sent by the caller.
            DateTime newExpire = utcNow + ticketLife;
            return new FormsAuthenticationTicket(tOld.Version, tOld.Name, utcNow, newExpire, tOld.IsPersistent, tOld.UserData, tOld.CookiePath);
        }

        public static void SetAuthCookie(string userName, bool createPersistentCookie)
        {
            HttpCookie cookie = GetAuthCookie(userName, createPersistentCookie, FormsCookiePath);
            HttpContext.Current.Response.Cookies.Add(cookie);
        }
        public static void SignOut()
        {
            // Removing any auth cookie already queued on this response, then adding an empty one
            // with the same name and path and a past expiry, makes the browser discard its stored
            // cookie.
            HttpContext.Current.Response.Cookies.Remove(FormsCookieName);
            HttpContext.Current.Response.Cookies.Add(new HttpCookie(FormsCookieName, string.Empty)
            {
                Expires = new DateTime(1999, 10, 12),
                HttpOnly = true,
                Secure = RequireSSL,
                Path = FormsCookiePath
            });
        }
        private static HttpCookie GetAuthCookie(string userName, bool createPersistentCookie, string strCookiePath)
        {
            if (userName == null)
            {
                userName = string.Empty;
            }
            if (strCookiePath == null || strCookiePath.Length < 1)
            {
                strCookiePath = FormsCookiePath;
            }
            DateTime now = DateTime.UtcNow;
            DateTime expiration = now + Timeout;
            // Tickets are created at version 2 and carry no user data.
            FormsAuthenticationTicket ticket = new FormsAuthenticationTicket(2, userName, now, expiration, createPersistentCookie, string.Empty, strCookiePath);
            string text = Encrypt(ticket);
            if (text == null || text.Length < 1)
            {
                throw new HttpException("Unable to encrypt cookie ticket.");
            }
            HttpCookie authCookie = new HttpCookie(FormsCookieName, text)
            {
                HttpOnly = true,
                Path = strCookiePath,
                Secure = RequireSSL,
                Domain = CookieDomain
            };
            // Only persistent cookies get an Expires value; otherwise the browser keeps a session
            // cookie, though the ticket inside still expires after Timeout.
            if (ticket.IsPersistent)
            {
                authCookie.Expires = ticket.Expiration;
            }
            return authCookie;
        }
    }
}
