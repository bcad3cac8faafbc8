/*
 * Wraps a derived API handler so that every call is tied to an API key and logged. The key is
 * resolved once per request, from a header, a JSON body property or a query/form field. The
 * derived handler then writes through a LoggedResponseStream, which passes bytes on to the real
 * output and keeps a copy of up to 10 MB. After a normal finish, or after an HttpException, a
 * LogRequestInput is built from the request, the captured or error body and the key's logging
 * options, and handed to LogRequestAsync. Other exceptions propagate without a log entry.
 */
using System;
using System.Buffers;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Privobex.Licensing;

#nullable enable

namespace Privobex.Web.Handlers.Api;

public abstract class ApiKeySecuredHandler : StandardApiHandler
{
    protected abstract bool TryGetApiKey(string name, [MaybeNullWhen(false)] out IApiKeyData key);
    protected abstract Task LogRequestAsync(LogRequestInput request);
    /// <summary>
    /// Derived handlers write their response to output so it can be captured for the log; they may
    /// set its SkipLoggingRequest or SkipLoggingResponse flags to leave bodies out.
    /// </summary>
    protected abstract Task ProcessRequestInternalAsync(AhHttpContext context, LoggedResponseStream output, WrappedApiKey apiKey);

    /// <summary>
    /// Sealed so the key lookup and logging wrap every request; derived classes implement the
    /// three-argument overload instead.
    /// </summary>
    protected sealed override async Task ProcessRequestInternalAsync(AhHttpContext context)
    {
        var apiKey = TryGetApiKey(context);
        bool doNotLogRequest = false;

        try
        {
            // The stream is disposed, and its pooled buffer returned, before the outer
            // HttpException handler runs, so that handler can only use the flag copied into
            // doNotLogRequest.
            using (var logStream = new LoggedResponseStream(context.Response.OutputStream))
            {
                try
                {
                    await this.ProcessRequestInternalAsync(context, logStream, apiKey);
                    
                    doNotLogRequest = logStream.SkipLoggingRequest;
                    await LogApiAccess(context.Request, logStream.ToArray(), apiKey, context.Response.StatusCode, logStream.SkipLoggingRequest);
                }
                catch
                {
                    // Copied before rethrowing because logStream is no longer usable once the
                    // using block exits.
                    doNotLogRequest = logStream.SkipLoggingRequest;
                    throw;
                }
            }
        }
        catch (HttpException e)
        {
            // The error path logs the exception message, encoded to bytes, as the response body,
            // with the exception's HTTP code instead of the response status.
            await LogApiAccess(context.Request, TalroVel.UTF8Encoding.GetBytes(e.Message), apiKey, e.HttpCode, doNotLogRequest);
            throw;
        }
    }
    private WrappedApiKey TryGetApiKey(AhHttpContext context)
    {
        string? keyText = null;

        // The ?? only falls back when X-ApiKey is absent, not when it is empty; an empty value
        // then moves on to the body or query/form checks.
        var xapikey = context.Request.Headers["X-ApiKey"] ?? context.Request.Headers[$"X-{TalroVel.ApplicationName}-ApiKey"];
        if (!string.IsNullOrEmpty(xapikey))
        {
            keyText = xapikey;
        }
        else if (context.Request.ContentType?.Contains("application/json", StringComparison.OrdinalIgnoreCase) == true)
        {
            try
            {
                // Properties of the root object are scanned. A later API_Key match overwrites an
                // earlier one, while a parse error, a non-object root or a non-string value ends
                // the scan silently, keeping whatever was found so far.
                using var document = JsonDocument.Parse(context.Request.InputStream);

                foreach (var item in document.RootElement.EnumerateObject())
                {
                    if (string.Equals(item.Name, "API_Key", StringComparison.OrdinalIgnoreCase))
                        keyText = item.Value.GetString();
                }
            }
            catch
            {
            }

            // Rewinds the body so the derived handler can read it from the start; this relies on
            // the input stream being seekable.
            context.Request.InputStream.Position = 0;
        }
        else
        {
            // Precedence is query key, form key, query API_Key, then form API_Key.
            keyText = context.Request.QueryString["key"] ?? context.Request.Form["key"] ?? context.Request.QueryString["API_Key"] ?? context.Request.Form["API_Key"];
        }

        // An unknown or empty key still produces a WrappedApiKey carrying the text with null data,
        // so the access is logged under that text and derived handlers can reject it.
        if(!string.IsNullOrEmpty(keyText) && this.TryGetApiKey(keyText, out var keyData))
        {
            return new WrappedApiKey(keyText, keyData);
        }
        else
        {
            return new WrappedApiKey(keyText, null);
        }
    }
    private async Task LogApiAccess(AhHttpRequest request, byte[] responseBody, WrappedApiKey apiKey, int responseCode, bool doNotLogRequest)
    {
        // The request body is left out if either the stream flag or the key's configuration asks
        // for it. The response body is left out only by the key's configuration, or arrives as
        // null when capture was skipped or overflowed.
        var includeRequestBody = !doNotLogRequest && !(apiKey.Key?.DoNotLogRequest ?? false);
        var includeResponseBody = !(apiKey.Key?.DoNotLogResponse ?? false);

        LogRequestInput lri = new LogRequestInput(
            KeyText: apiKey.KeyText ?? "(not specified)",
            TimeStamp: DateTimeOffset.Now,
            RequestUrl: request.RawUrl,
            RequestMethod: request.HttpMethod,
            RequestIPAddress: request.UserIpAddress,
            ResponseCode: responseCode,
            ResponseBody: includeResponseBody ? responseBody : null,
            RequestBody: null
        );

        if (includeRequestBody)
        {
            var requestMethod = request.HttpMethod;
            // Only buffered, non-GET/HEAD requests have a body to re-read; it is rewound because
            // the handler may already have consumed it.
            if (requestMethod != "GET" && requestMethod != "HEAD" && request.IsBuffered)
            {
                request.InputStream.Position = 0;
                using var tempRequestStream = new MemoryStream();
                await request.InputStream.CopyToAsync(tempRequestStream);
                lri = lri with { RequestBody = tempRequestStream.ToArray() };
            }
        }

        await this.LogRequestAsync(lri);
    }

    /// <summary>
    /// Captures an ApiKey and its data.
    /// </summary>
    /// <param name="KeyText">The key text used to access the key. May or may not be valid;
    /// use KeyData to check for valid key data.</param>
    /// <param name="KeyData">Key data associated with KeyText</param>
    protected sealed record WrappedApiKey(string? KeyText, IApiKeyData? KeyData)
    {
        private ApiKey? key;
        /// <summary>
        /// Lazily deserializes the key configuration and caches it in key; returns null whenever
        /// KeyData is null.
        /// </summary>
        public ApiKey? Key
        {
            get
            {
                if (KeyData is null)
                    return null;

                return key ??= Privobex.Serialization.Persistence.DeserializeFromPersistedObjectXml<ApiKey>(KeyData.ApiKey_Configuration, true);
            }
        }
    }
    /// <summary>
    /// Write-only pass-through stream. Every write goes to the inner stream first and is then
    /// copied into a pooled buffer at pos; length tracks the highest byte captured.
    /// </summary>
    protected sealed class LoggedResponseStream : Stream
    {
        /// <summary>
        /// Capture cap of 10485760 bytes; a write reaching past it turns capture off for the rest
        /// of the request.
        /// </summary>
        private const int MaxResponseLength = 10485760; // 10 MB

        private readonly Stream inner;
        private byte[] captured;
        private int length;
        private int pos;
        private bool disposed;

        internal LoggedResponseStream(Stream inner)
        {
            this.inner = inner ?? throw new ArgumentNullException(nameof(inner));
            // The pool may return an array larger than 1024 bytes.
            this.captured = ArrayPool<byte>.Shared.Rent(1024);
        }

        public bool SkipLoggingResponse { get; set; } = false;
        public bool SkipLoggingRequest { get; set; } = false;

        public override bool CanRead => false;
        public override bool CanSeek => this.inner.CanSeek;
        public override bool CanWrite => this.inner.CanWrite;
        public override long Length => this.inner.Length;
        public override long Position
        {
            get => this.inner.Position;
            // Moves both the inner stream and the capture position, so later writes overwrite
            // captured bytes at the same offset.
            set => this.pos = (int)(this.inner.Position = value);
        }

        /// <summary>
        /// Returns null when response logging is off, and otherwise an exact-size copy, because the
        /// pooled buffer goes back to the pool on dispose.
        /// </summary>
        public byte[]? ToArray()
        {
            if (this.SkipLoggingResponse)
                return null;

            if (this.length == 0)
                return Array.Empty<byte>();

            var copy = new byte[this.length];
            this.captured.AsSpan(0, this.length).CopyTo(copy);

            return copy;
        }

        public override void Flush()
        {
            this.inner.Flush();
        }
        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }
        public override long Seek(long offset, SeekOrigin origin)
        {
            var newpos = this.inner.Seek(offset, origin);
            this.pos = (int)newpos;
            return newpos;
        }
        public override void SetLength(long value)
        {
            this.inner.SetLength(value);
            // A length beyond the cap switches capture off; the return value is ignored here.
            this.EnsureCapacity(value);
        }
        public override void Write(ReadOnlySpan<byte> buffer)
        {
            this.inner.Write(buffer);
            this.InnerWrite(buffer);
        }
        public override void Write(byte[] buffer, int offset, int count)
        {
            this.Write(buffer.AsSpan(offset, count));
        }
        public override void WriteByte(byte value)
        {
            this.inner.WriteByte(value);
            if(this.EnsureCapacity(this.pos + 1))
            {
                this.captured[this.pos++] = value;
                if (this.length < this.pos)
                    this.length = this.pos;
            }
        }

        public override async ValueTask WriteAsync(ReadOnlyMemory<byte> buffer, CancellationToken cancellationToken = default)
        {
            await this.inner.WriteAsync(buffer, cancellationToken).ConfigureAwait(false);
            this.InnerWrite(buffer.Span);
        }
        public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) => this.WriteAsync(buffer.AsMemory(offset, count), cancellationToken).AsTask();

        /// <summary>
        /// The disposed flag ensures the pooled buffer is returned at most once.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                    ArrayPool<byte>.Shared.Return(this.captured);

                this.disposed = true;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Returns false when capture is off. Growth compares against length, the captured count,
        /// not the array size: with length 100 and a 50-byte write at pos 100, total is 150 and
        /// newLength is max(150, 200) = 200; the 100 captured bytes are copied and the old array is
        /// returned to the pool.
        /// </summary>
        private bool EnsureCapacity(long total)
        {
            if (this.SkipLoggingResponse)
                return false;

            if (total > MaxResponseLength)
            {
                this.SkipLoggingResponse = true;
                return false;
            }

            if (this.length < total)
            {
                var newLength = Math.Max((int)total, this.length * 2);
                var newArray = ArrayPool<byte>.Shared.Rent(newLength);
                this.captured.AsSpan(0, this.length).CopyTo(newArray);
                ArrayPool<byte>.Shared.Return(this.captured);
                this.captured = newArray;
            }

            return true;
        }
        private void InnerWrite(ReadOnlySpan<byte> buffer)
        {
            // A write that cannot be captured still reached the inner stream; only the log copy is
            // lost.
            if (this.EnsureCapacity(this.pos + buffer.Length))
            {
                buffer.CopyTo(this.captured.AsSpan(this.pos));
                this.pos += buffer.Length;
                if (this.length < this.pos)
                    this.length = this.pos;
            }
        }
    }
}
