namespace Privobex.Web.PageFree;

/// <summary>
/// A page served under a canonical root URL followed by a path segment.
/// </summary>
public interface IPageFreeRegexHandler : IHttpAsyncHandler
{
    static abstract string GetCanonicalUrl();
}
