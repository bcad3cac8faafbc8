/*
 * Collects cache settings from page code and turns them into header values when the response
 * starts. The setters only record values. BuildCacheControl maps the recorded cacheability to a
 * Cache-Control string, and HttpResponse reads the other recorded fields itself.
 */
using Microsoft.Net.Http.Headers;

namespace System.Web
{
    public sealed class HttpCachePolicy
    {
        internal HttpCachePolicy()
        {
        }

        internal HttpCacheability? Cacheability { get; private set; }
        internal string CacheabilityExtension { get; private set; }
        internal DateTime? Expires { get; private set; }
        internal DateTime? LastModified { get; private set; }
        internal string ETag { get; private set; }

        public void SetCacheability(HttpCacheability cacheability)
        {
            this.Cacheability = cacheability;
        }

        public void SetExpires(DateTime expires)
        {
            this.Expires = expires;
        }

        public void SetLastModified(DateTime lastModified)
        {
            this.LastModified = lastModified;
        }

        public void SetETag(string etag)
        {
            this.ETag = etag;
        }

        /// <summary>
        /// Replaces any earlier extension instead of adding to it, so only the last call takes
        /// effect.
        /// </summary>
        public void AppendCacheExtension(string extension)
        {
            this.CacheabilityExtension = extension;
        }

        /// <summary>
        /// Returns null when SetCacheability was never called, so callers check Cacheability first.
        /// For example, Public with the extension ",max-age=60" is trimmed to "max-age=60" and
        /// gives "public, max-age=60".
        /// </summary>
        internal string BuildCacheControl()
        {
            string value = "private";

            if (this.Cacheability != null)
            {
                switch (this.Cacheability.Value)
                {
                    case HttpCacheability.Public:
                        value = "public";
                        break;
                    case HttpCacheability.Private:
                    case HttpCacheability.ServerAndPrivate:
                        value = "private";
                        break;
                    // Server is grouped with NoCache, so both produce no-cache for clients.
                    case HttpCacheability.NoCache:
                    case HttpCacheability.Server:
                        value = "no-cache";
                        break;
                    default:
                        value = "private";
                        break;
                }

                if (!string.IsNullOrWhiteSpace(this.CacheabilityExtension))
                    value += ", " + this.CacheabilityExtension.Trim().TrimStart(',');

                return value;
            }

            return null;
        }
    }
}
