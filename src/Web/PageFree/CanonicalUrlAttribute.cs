namespace Privobex.Web.PageFree;

/// <summary>
/// The URL a page-free page is served at (matched without regard to case).
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
public sealed class CanonicalUrlAttribute(string canonicalUrl) : Attribute
{
    public string CanonicalUrl { get; } = canonicalUrl;
}
