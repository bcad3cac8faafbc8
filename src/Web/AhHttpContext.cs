/*
 * Wraps one ASP.NET Core HttpContext with its own request, response, server and item views, and
 * keeps the current one in an async-local slot for static helpers. EnableCaching marks the
 * response cacheable and, when the ETag or If-Modified-Since matches, sets 304 and returns true.
 * Response bodies can go through a Brotli, gzip or deflate stream chosen from what client and
 * caller allow, and disposables can be tied to the end of the response.
 */
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Caching;
using System.Web;

namespace Privobex.Web;

public sealed class AhHttpContext
{
    /// <summary>
    /// Copies the native Items at construction, so later writes stay here and never reach
    /// NativeContext.Items; reading a missing key yields null instead of throwing.
    /// </summary>
    private sealed class AhItemsDic(IDictionary<object, object?> items) : IDictionary<object, object?>
    {
        /// <summary>
        /// The copy is made only when the source has entries; otherwise an empty dictionary is
        /// created on first use.
        /// </summary>
        private IDictionary<object, object?>? lazyDic = items.Count > 0 ? new Dictionary<object, object?>(items) : null;
        private IDictionary<object, object?> Dic => this.lazyDic ??= new Dictionary<object, object?>();
        public object? this[object key] { get => this.Dic.TryGetValue(key, out var value) ? value : null; set => this.Dic[key] = value; }
        public ICollection<object> Keys => this.Dic.Keys;
        public ICollection<object?> Values => this.Dic.Values;
        public int Count => this.Dic.Count;
        public bool IsReadOnly => this.Dic.IsReadOnly;
        public void Add(object key, object? value) => this.Dic.Add(key, value);
        public void Add(KeyValuePair<object, object?> item) => this.Dic.Add(item);
        public void Clear() => this.Dic.Clear();
        public bool Contains(KeyValuePair<object, object?> item) => this.Dic.Contains(item);
        public bool ContainsKey(object key) => this.Dic.ContainsKey(key);
        public void CopyTo(KeyValuePair<object, object?>[] array, int arrayIndex) => this.Dic.CopyTo(array, arrayIndex);
        public IEnumerator<KeyValuePair<object, object?>> GetEnumerator() => this.Dic.GetEnumerator();
        public bool Remove(object key) => this.Dic.Remove(key);
        public bool Remove(KeyValuePair<object, object?> item) => this.Dic.Remove(item);
        public bool TryGetValue(object key, [MaybeNullWhen(false)] out object? value) => this.Dic.TryGetValue(key, out value);
        IEnumerator IEnumerable.GetEnumerator() => this.Dic.GetEnumerator();
    }
    /// <summary>
    /// AsyncLocal keeps the value per async flow, so awaited code under one request sees that
    /// request's context.
    /// </summary>
    private static readonly AsyncLocal<AhHttpContext?> current = new();
    /// <summary>
    /// One process-wide cache named AhWebCache, shared by every context through Cache.
    /// </summary>
    private static readonly MemoryCache cache = new("AhWebCache");
    private readonly AhItemsDic items;

    internal AhHttpContext(Microsoft.AspNetCore.Http.HttpContext context)
    {
        this.NativeContext = context;
        this.Request = new AhHttpRequest(context.Request);
        this.Response = new AhHttpResponse(context.Response);
        this.Server = new AhHttpServerUtility(this);
        this.User = context.User;
        this.items = new AhItemsDic(this.NativeContext.Items);
    }

    public static AhHttpContext? Current { get => current.Value; internal set => current.Value = value; }
    public AhHttpRequest Request { get; }
    public AhHttpResponse Response { get; }
    public IDictionary<object, object?> Items => items;
    public IHttpAsyncHandler? Handler { get; set; }
    public System.Security.Principal.IPrincipal User { get; set; }
    public AhHttpServerUtility Server { get; }
    public Microsoft.AspNetCore.Http.HttpContext NativeContext { get; }
    public Exception? Error { get; internal set; }
    public MemoryCache Cache => cache;
    public AhHttpApplication? ApplicationInstance { get; internal set; }
    public CancellationToken CancellationToken => this.NativeContext.RequestAborted;
    internal IHttpAsyncHandler? TransferTarget { get; set; }
    internal bool ErrorHandled { get; set; }

    public bool EnableCaching(DateTime lastModified, string? etag = null)
    {
        this.Response.Cache.SetCacheability(HttpCacheability.Public);
        // Clamping to now keeps Last-Modified out of the future; the If-Modified-Since check below
        // still uses the unclamped UTC value.
        lastModified = lastModified.ToUniversalTime();
        var utcNow = DateTime.UtcNow;
        this.Response.Cache.SetLastModified(lastModified > utcNow ? utcNow : lastModified);

        if (!string.IsNullOrEmpty(etag))
            this.Response.Cache.SetETag(etag);

        if (!string.IsNullOrEmpty(etag))
        {
            var ifNoneMatch = this.Request.Headers["If-None-Match"];
            // The whole header must equal the tag; on a match the reply becomes 304 and true tells
            // the caller to skip the body.
            if (ifNoneMatch == etag)
            {
                this.Response.StatusCode = 304;
                return true;
            }
        }

        var ifModifiedSinceValue = this.Request.Headers["If-Modified-Since"];

        // The header's date is read as UTC, like lastModified. One minute of slack absorbs the
        // header's whole-second precision; e.g. If-Modified-Since 10:00:00 still matches a
        // modification at 10:00:40.
        if (ifModifiedSinceValue != null && DateTime.TryParseExact(ifModifiedSinceValue, "R", null, System.Globalization.DateTimeStyles.AssumeUniversal | System.Globalization.DateTimeStyles.AdjustToUniversal, out var ifModifiedSinceDate) && ifModifiedSinceDate.Add(new TimeSpan(0, 1, 0)) >= lastModified)
        {
            this.Response.StatusCode = 304;
            return true;
        }

        // No validator matched: the response stays cacheable but the full body must be sent.
        return false;
    }
    /// <summary>
    /// True only when the item holds the boolean true; a missing key reads as null and gives false.
    /// </summary>
    public bool IsAuthenticatedUsingIntegratedAuthentication() => this.Items["IntegratedAuthInclused"] as bool? == true;
    public Stream GetOutputStreamWithCompression() => this.GetOutputStreamWithCompression(ContentCompression.All);
    public Stream GetOutputStreamWithCompression(ContentCompression enabledModes)
    {
        // Of the modes both accepted by the request and enabled by the caller, Brotli wins over
        // gzip and gzip over deflate, each at the Fastest level behind a BufferedStream.
        var modes = this.Request.GetSupportedCompressionModes() & enabledModes;
        if (modes.HasFlag(ContentCompression.Brotli))
        {
            this.Response.AppendHeader("Content-Encoding", "br");
            return new BufferedStream(new System.IO.Compression.BrotliStream(this.Response.OutputStream, System.IO.Compression.CompressionLevel.Fastest));
        }
        if (modes.HasFlag(ContentCompression.GZip))
        {
            this.Response.AppendHeader("Content-Encoding", "gzip");
            return new BufferedStream(new System.IO.Compression.GZipStream(this.Response.OutputStream, System.IO.Compression.CompressionLevel.Fastest));
        }
        if (modes.HasFlag(ContentCompression.Deflate))
        {
            this.Response.AppendHeader("Content-Encoding", "deflate");
            return new BufferedStream(new System.IO.Compression.DeflateStream(this.Response.OutputStream, System.IO.Compression.CompressionLevel.Fastest));
        }
        // With no common mode the raw output stream is returned and no Content-Encoding header is
        // added.
        return this.Response.OutputStream;
    }
    public void DisposeOnPipelineCompleted(IDisposable? target)
    {
        // Null is ignored; otherwise the response disposes the target when it finishes.
        if (target != null)
            this.Response.NativeResponse.RegisterForDispose(target);
    }
}
