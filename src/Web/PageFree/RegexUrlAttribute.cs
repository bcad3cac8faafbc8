namespace Privobex.Web.PageFree;

/// <summary>
/// Attribute for class that causes a regular expression to match against url for processing. Instead of connecting
/// url to class by file name, a regex /RootUrl(MatchExpression)?(MatchExpression)?...$ is used
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
public sealed class RegexUrlAttribute(string rootUrl, string matchExpression) : Attribute
{
    /// <summary>
    /// With an empty root the whole pattern comes from matchExpression.
    /// </summary>
    public RegexUrlAttribute(string matchExpression) : this(string.Empty, matchExpression)
    {
    }

    /// <summary>
    /// Gets the URL in which sub-URLS are matched against the MatchExpression
    /// ex: if ~/App/Registration is the RootUrl, all requests which match are redirect to the handler, provided they begin with this url
    /// ~/App/RegistrationTEST <= no match
    /// ~/App/Registration <= no match if MatchExpression is not Empty
    /// ~/App/Registration/ <= no match if MatchExpression is not Empty
    /// ~/App/Registration/1 <= no match if MatchExpression is not Empty
    /// ~/App/Registration/1/ <= no match if MatchExpression is like "(/[0-9]+)?$"
    /// </summary>
    public string RootUrl { get; } = rootUrl;
    /// <summary>
    /// Gets the Match expression that answers the question "what/where/when should this URL be reroute?"
    /// ex: if ~/App/Registration is the RootUrl, all requests which match are redirect to the handler, provided they begin with this url
    /// ~/App/RegistrationTEST <= no match
    /// ~/App/Registration <= no match if MatchExpression is not Empty
    /// ~/App/Registration/ <= no match if MatchExpression is not Empty
    /// ~/App/Registration/1 <= no match if MatchExpression is not Empty
    /// ~/App/Registration/1/ <= no match if MatchExpression is like "(/[0-9]+)?$"
    /// </summary>
    public string MatchExpression { get; } = matchExpression;
    /// <summary>
    /// Gets the Regex that answers the question "what/where/when should this URL be reroute?". This
    /// expression has to match right through to the end of the url
    /// ex: if ~/App/Registration is the RootUrl, all requests which match are redirect to the handler, provided they begin with this url
    /// ~/App/RegistrationTEST <= no match
    /// ~/App/Registration <= no match if MatchExpression is not Empty
    /// ~/App/Registration/ <= no match if MatchExpression is not Empty
    /// ~/App/Registration/1 <= no match if MatchExpression is not Empty
    /// ~/App/Registration/1/ <= no match if MatchExpression is like "(/[0-9]+)?$"
    /// </summary>
    public string FullExpression
    {
        get
        {
            var matchExpression = this.MatchExpression;
            // The pattern is anchored at both ends. RootUrl is inserted as regex text, not
            // escaped, so any regex characters in it act as pattern syntax.
            if (!matchExpression.EndsWith('$'))
                matchExpression += "$";

            return "^" + this.RootUrl + matchExpression;
        }
    }
}
