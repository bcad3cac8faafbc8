/*
 * Collects cache settings for a response and turns the cacheability and extension into a
 * Cache-Control value. Expiry, last-modified and ETag are only stored for internal readers. Each
 * setter overwrites the previous value, so a second AppendCacheExtension replaces the first.
 */
using System.Web;

namespace Privobex.Web;

public sealed class AhHttpCachePolicy
{
    internal AhHttpCachePolicy() { }

    internal HttpCacheability? Cacheability { get; private set; }
    internal string? CacheabilityExtension { get; private set; }
    internal DateTime? Expires { get; private set; }
    internal DateTime? LastModified { get; private set; }
    internal string? ETag { get; private set; }

    public void SetCacheability(HttpCacheability cacheability) => this.Cacheability = cacheability;
    public void SetExpires(DateTime expires) => this.Expires = expires;
    public void SetLastModified(DateTime lastModified) => this.LastModified = lastModified;
    public void SetETag(string etag) => this.ETag = etag;
    public void AppendCacheExtension(string extension) => this.CacheabilityExtension = extension;

    internal string? BuildCacheControl()
    {
        // No header is built until SetCacheability has been called.
        if (this.Cacheability == null)
            return null;

        string cacheControl;
        switch (this.Cacheability)
        {
            case HttpCacheability.Public: cacheControl = "public"; break;
            case HttpCacheability.Private: cacheControl = "private"; break;
            case HttpCacheability.NoCache: cacheControl = "no-cache"; break;
            // Server maps to no-cache, ServerAndPrivate to private, and any unlisted value falls
            // back to private.
            case HttpCacheability.Server: cacheControl = "no-cache"; break;
            case HttpCacheability.ServerAndPrivate: cacheControl = "private"; break;
            default: cacheControl = "private"; break;
        }
        if (!string.IsNullOrWhiteSpace(this.CacheabilityExtension))
            cacheControl += ", " + this.CacheabilityExtension.Trim().TrimStart(',');

        return cacheControl;
    }
}
