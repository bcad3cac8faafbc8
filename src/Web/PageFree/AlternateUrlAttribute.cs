namespace Privobex.Web.PageFree;

/// <summary>
/// Another URL of a page-free page: served as the page, or redirected to its canonical URL.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
public sealed class AlternateUrlAttribute(string alternateUrl) : Attribute
{
    public string AlternateUrl { get; } = alternateUrl;
    public RedirectType RedirectType { get; set; }
    public bool CopyQueryString { get; set; }
}
