using System;
using System.Net;
using System.Runtime.Caching;

#nullable enable

namespace Privobex.Web;

/// <summary>
/// Represents an error that should be displayed to the user in the form of an error page.
/// </summary>
public sealed class WebError
{
    /// <summary>
    /// Prefix keeps error entries apart from other keys in the shared cache; callers only ever see
    /// the key without it.
    /// </summary>
    private const string CachePrefix = "CachedErrors_";

    /// <summary>
    /// Initializes a new <see cref="WebError"/> instance.
    /// </summary>
    /// <param name="statusCode">HTTP status code of the error.</param>
    /// <param name="title">Title of the error.</param>
    /// <param name="ex">Exception that caused the error.</param>
    public WebError(HttpStatusCode statusCode, string title, Exception ex)
    {
        this.StatusCode = statusCode;
        this.Title = title;
        this.Exception = ex;
    }

    public HttpStatusCode StatusCode { get; }
    public string Title { get; }
    public Exception Exception { get; }

    /// <summary>
    /// Adds the error to the AhHttpContext.Current.Cache.
    /// </summary>
    /// <param name="error">Error to add.</param>
    public static string AddToCache(WebError error)
    {
        string key = Guid.NewGuid().ToString("n").ToLowerInvariant();

        AhHttpContext.Current?.Cache.Add(
            new CacheItem(CachePrefix + key, error),
            new CacheItemPolicy { SlidingExpiration = TimeSpan.FromMinutes(15) }
        );

        return key;
    }
    /// <summary>
    /// Retrieves a previously-stored error from cache.
    /// </summary>
    /// <param name="key">Error key.</param>
    public static WebError GetFromCache(string key)
    {
        return AhHttpContext.Current?.Cache.Get(CachePrefix + key) as WebError
            ?? new WebError(HttpStatusCode.Gone, "Cached Error Expired", new Exception("The cached error information has expired."));
    }
}
