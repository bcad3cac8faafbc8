/*
 * An immutable authentication ticket holding a user name, issue and expiry times in UTC, a
 * persistence flag, extra user data and a cookie path. The second constructor builds a version 2
 * ticket for the root path that expires the given number of minutes after now.
 */
namespace Privobex.Web.Security;

public sealed class AhAuthenticationTicket
{
    public AhAuthenticationTicket(int version, string name, DateTime issueDate, DateTime expiration, bool isPersistent, string userData = "", string cookiePath = "/")
    {
        this.Version = version;
        this.Name = name;
        // ToUniversalTime converts local times and treats Unspecified times as local, while UTC
        // values pass through unchanged.
        this.IssueDate = issueDate.ToUniversalTime();
        this.Expiration = expiration.ToUniversalTime();
        this.IsPersistent = isPersistent;
        this.UserData = userData;
        this.CookiePath = cookiePath;
    }
    public AhAuthenticationTicket(string name, bool isPersistent, int timeout)
    {
        this.Version = 2;
        this.Name = name;
        this.IssueDate = DateTime.UtcNow;
        this.IsPersistent = isPersistent;
        this.UserData = string.Empty;
        this.Expiration = IssueDate.AddMinutes(timeout);
        this.CookiePath = "/";
    }

    public int Version { get; }
    public string Name { get; }
    public DateTime IssueDate { get; }
    public DateTime Expiration { get; }
    public bool IsPersistent { get; }
    public string UserData { get; }
    public string CookiePath { get; }

    public bool Expired => this.Expiration < DateTime.UtcNow;
}
