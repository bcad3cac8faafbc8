/*
 * Pairs a user name with a timestamp and converts it to and from text: the user, the ":::"
 * separator, then the round-trip ("o") date.
 */
namespace Privobex.Web.Security;

internal sealed class AntiCsrfToken
{
    private static readonly string[] Separator = [":::"];

    public AntiCsrfToken(string user, DateTimeOffset date)
    {
        this.User = user;
        this.Date = date;
    }

    public static AntiCsrfToken? FromString(string s)
    {
        if (string.IsNullOrEmpty(s))
            return null;

        // With a count of 2, only the first ":::" splits the text, and input without the separator
        // throws when split[1] is read.
        var split = s.Split(Separator, 2, default);
        return new AntiCsrfToken(split[0], DateTimeOffset.Parse(split[1]));
    }

    public string User { get; }
    public DateTimeOffset Date { get; }

    public override string ToString() => this.User + Separator[0] + this.Date.ToString("o");
}
