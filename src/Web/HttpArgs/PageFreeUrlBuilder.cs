using System.Text;
using System.Web;

namespace Privobex.Web.HttpArgs;

/// <summary>
/// Helper class to build URLs containing both URL arguments and query string arguments.
/// </summary>
public sealed class PageFreeUrlBuilder
{
    private readonly List<string> urlArgs = [];
    private readonly Dictionary<string, string> queryArgs = [];

    /// <summary>
    /// Initializes a new instance of the <see cref="PageFreeUrlBuilder"/> class.
    /// </summary>
    public PageFreeUrlBuilder(string pageUrl)
    {
        this.PageUrl = pageUrl;
    }
    /// <summary>
    /// Gets the base page URL (without arguments).
    /// </summary>
    public string PageUrl { get; }
    /// <summary>
    /// Gets the URL arguments added to the URL.
    /// </summary>
    public IList<string> UrlArguments => this.urlArgs;
    /// <summary>
    /// Gets the query arguments added to the URL.
    /// </summary>
    public IDictionary<string, string> QueryArguments => this.queryArgs;

    /// <summary>
    /// Converts the URL and arguments to a string.
    /// </summary>
    public override string ToString()
    {
        if (this.UrlArguments.Count == 0 && this.QueryArguments.Count == 0)
            return this.PageUrl;

        var sb = new StringBuilder(this.PageUrl);

        if (this.UrlArguments.Count > 0)
        {
            if (sb.Length == 0 || sb[^1] != '/')
                sb.Append('/');

            foreach (var arg in this.UrlArguments)
            {
                sb.Append(HttpUtility.UrlEncode(arg));
                sb.Append('/');
            }

            sb.Length--;
        }

        if (this.QueryArguments.Count > 0)
        {
            sb.Append('?');

            foreach (var arg in this.QueryArguments)
            {
                sb.Append(arg.Key);
                sb.Append('=');
                sb.Append(Uri.EscapeDataString(arg.Value!));
                sb.Append('&');
            }

            sb.Length--;
        }

        return sb.ToString();
    }
}
