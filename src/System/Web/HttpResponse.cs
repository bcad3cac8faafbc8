/*
 * By default, output collects in a temporary buffer and is sent only when CompleteAsync runs,
 * which sets Content-Length from the buffer's size. With BufferOutput off, OutputStream is the
 * native body and writes go straight out. Output is a lazily created text writer over
 * OutputStream, so Output and OutputStream share one destination. A callback registered for the
 * start of the response applies the cache policy and the cookie collection to the native headers.
 * CompleteAsync and InnerDispose both dispose the writer, so Output cannot be written after
 * either.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using Privobex.IO;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Net.Http.Headers;

namespace System.Web
{
    public sealed class HttpResponse
    {
        private Privobex.IO.TemporaryStream buffer;
        private Privobex.IO.UndisposableStream bufferWrapper;
        /// <summary>
        /// Set on the first OutputStream access, including access through Output. From then on
        /// BufferOutput cannot be switched, and ClearContent checks the buffering mode before
        /// clearing.
        /// </summary>
        private bool streamAccessed;
        private readonly Lazy<IO.TextWriter> outputWriter;
        private bool bufferOutput = true;

        public HttpResponseCookieCollection Cookies { get; } = new HttpResponseCookieCollection();

        public Text.Encoding ContentEncoding { get; set; } = Privobex.TalroVel.UTF8Encoding;
        public HttpCachePolicy Cache { get; } = new HttpCachePolicy();

        internal HttpResponse(Microsoft.AspNetCore.Http.HttpResponse response)
        {
            this.NativeResponse = response;
            // The writer captures OutputStream and ContentEncoding at first use, so a
            // ContentEncoding set after that is ignored.
            this.outputWriter = new Lazy<IO.TextWriter>(() => new IO.StreamWriter(this.OutputStream, this.ContentEncoding));
            // Cache and cookie headers are applied only when the native response starts, so every
            // change made before that point counts.
            response.OnStarting(this.BeforeSendHeadersAsync);
        }

        public Microsoft.AspNetCore.Http.HttpResponse NativeResponse { get; }

        public bool BufferOutput
        {
            get => this.bufferOutput;
            set
            {
                if (this.bufferOutput != value)
                {
                    if (this.streamAccessed)
                        throw new InvalidOperationException("Cannot enable or disable buffering after using the output stream.");

                    this.bufferOutput = value;
                }
            }
        }

        /// <summary>
        /// The buffer and its wrapper are created once, and later accesses return the same wrapper.
        /// </summary>
        public IO.Stream OutputStream
        {
            get
            {
                this.streamAccessed = true;
                if (this.BufferOutput)
                {
                    if (this.bufferWrapper == null)
                    {
                        this.buffer = new Privobex.IO.TemporaryStream();
                        this.bufferWrapper = new Privobex.IO.UndisposableStream(this.buffer);
                    }

                    return this.bufferWrapper;
                }
                else
                {
                    return this.NativeResponse.Body;
                }
            }
        }

        public IO.TextWriter Output => this.outputWriter.Value;
        /// <summary>
        /// Read afresh from the native response on each access; changes are written through to it.
        /// </summary>
        public NameValueCollection Headers => new Privobex.Web.ResponseHeaderCollection(this.NativeResponse.Headers);
        public string ContentType { get => this.NativeResponse.ContentType; set => this.NativeResponse.ContentType = value; }
        /// <summary>
        /// Counts minutes from now. Setting 30 writes an Expires header 30 minutes ahead. Reading
        /// converts the remaining time back, rounded, and gives 0 when no header is set.
        /// </summary>
        public int Expires
        {
            get => System.Convert.ToInt32(this.NativeResponse.GetTypedHeaders().Expires?.Subtract(DateTimeOffset.Now).TotalMinutes ?? 0);
            set => this.NativeResponse.GetTypedHeaders().Expires = DateTimeOffset.Now.AddMinutes(value);
        }
        public bool IsRequestBeingRedirected { get; private set; }
        public bool HeadersWritten => this.NativeResponse.HasStarted;
        public int StatusCode { get => this.NativeResponse.StatusCode; set => this.NativeResponse.StatusCode = value; }
        public string StatusDescription { get => this.NativeResponse.HttpContext.Features.Get<IHttpResponseFeature>().ReasonPhrase; set => this.NativeResponse.HttpContext.Features.Get<IHttpResponseFeature>().ReasonPhrase = value; }
        public bool TrySkipIisCustomErrors { get; set; }
        /// <summary>
        /// Becomes false once the native request-aborted token is cancelled.
        /// </summary>
        public bool IsClientConnected => !this.NativeResponse.HttpContext.RequestAborted.IsCancellationRequested;

        public string RedirectLocation
        {
            get => this.NativeResponse.Headers["Location"];
            set => this.NativeResponse.Headers["Location"] = value;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void Redirect(string url, bool completeRequest) => this.Redirect(url);
        /// <summary>
        /// The native redirect sends 302 here and 301 in RedirectPermanent, and both flag the
        /// response as redirected. The completeRequest overloads call these methods directly.
        /// </summary>
        public void Redirect(string url)
        {
            this.NativeResponse.Redirect(url);
            this.IsRequestBeingRedirected = true;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void RedirectPermanent(string url, bool completeRequest) => this.RedirectPermanent(url);
        public void RedirectPermanent(string url)
        {
            this.NativeResponse.Redirect(url, true);
            this.IsRequestBeingRedirected = true;
        }

        /// <summary>
        /// Content-Length goes to the typed ContentLength and must parse as a long, or long.Parse
        /// throws. Any other name replaces an existing header of that name.
        /// </summary>
        public void AppendHeader(string name, string value)
        {
            if (string.Equals(name, "Content-Length", StringComparison.OrdinalIgnoreCase))
            {
                this.NativeResponse.ContentLength = long.Parse(value);
            }
            else
            {
                this.NativeResponse.Headers[name] = value;
            }
        }
        
        public void AddHeader(string name, string value) => this.AppendHeader(name, value);

        /// <summary>
        /// Clears only the body and leaves the headers in place.
        /// </summary>
        public void Clear() => this.ClearContent();

        public void ClearHeaders()
        {
            if (this.NativeResponse.HasStarted)
                throw new InvalidOperationException("Cannot clear headers after they have been sent to the client.");

            this.NativeResponse.Headers.Clear();
        }

        /// <summary>
        /// Does nothing before the output stream is used. When buffering, it empties the buffer.
        /// Without buffering, content already sent cannot be taken back, so it throws.
        /// </summary>
        public void ClearContent()
        {
            if (this.streamAccessed)
            {
                if (!this.bufferOutput)
                    throw new InvalidOperationException("Cannot clear content after accessing output stream when buffering is disabled.");

                if (this.buffer != null)
                {
                    // Text still held by the Output writer is flushed first, so it is cleared too.
                    if (this.outputWriter.IsValueCreated)
                        this.outputWriter.Value.Flush();
                    this.buffer.Position = 0;
                    this.buffer.SetLength(0);
                }
            }
        }

        public void Write(string value)
        {
            if (!string.IsNullOrEmpty(value))
                this.Output.Write(value);
        }

        public void Write(char value) => this.Output.Write(value);
        public void BinaryWrite(byte[] buffer) => this.OutputStream.Write(buffer, 0, buffer.Length);

        public void Flush()
        {
        }

        /// <summary>
        /// Releases the writer and the buffer without sending anything.
        /// </summary>
        internal void InnerDispose()
        {
            if (this.outputWriter.IsValueCreated)
                this.outputWriter.Value.Dispose();

            this.bufferWrapper?.Dispose();
            this.buffer?.Dispose();
        }

        /// <summary>
        /// Disposing the writer first flushes its pending text into the buffer. For example, 1200
        /// buffered bytes are rewound, Content-Length is set to 1200 and the bytes are copied to
        /// the native body before the native response completes.
        /// </summary>
        internal async System.Threading.Tasks.Task CompleteAsync()
        {
            if (this.outputWriter.IsValueCreated)
                this.outputWriter.Value.Dispose();

            if (this.BufferOutput && this.streamAccessed && this.buffer != null)
            {
                this.buffer.Position = 0;
                this.NativeResponse.ContentLength = this.buffer.Length;
                await this.buffer.CopyToAsync(this.NativeResponse.Body).ConfigureAwait(false);
            }

            await this.NativeResponse.CompleteAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Without a cacheability setting, Cache-Control becomes private. Last-Modified and ETag
        /// from the policy are written only when no header of that name already exists, so explicit
        /// headers win. A cookie with a null Value is deleted on the client, and every other cookie
        /// is appended with its own options.
        /// </summary>
        private System.Threading.Tasks.Task BeforeSendHeadersAsync()
        {
            if (this.Cache.Cacheability != null)
                this.NativeResponse.GetTypedHeaders().CacheControl = CacheControlHeaderValue.Parse(this.Cache.BuildCacheControl());
            else
                this.NativeResponse.GetTypedHeaders().CacheControl = CacheControlHeaderValue.Parse("private");

            if (this.Cache.LastModified != null && !this.NativeResponse.Headers.ContainsKey("Last-Modified"))
                this.NativeResponse.Headers["Last-Modified"] = this.Cache.LastModified.Value.ToUniversalTime().ToString("R", Globalization.DateTimeFormatInfo.InvariantInfo);

            if (!string.IsNullOrEmpty(this.Cache.ETag) && !this.NativeResponse.Headers.ContainsKey("ETag"))
                this.NativeResponse.Headers["ETag"] = this.Cache.ETag;

            foreach (var cookie in this.Cookies)
            {
                if (cookie.Value != null)
                    this.NativeResponse.Cookies.Append(cookie.Name, cookie.Value, cookie.GetCookieOptions());
                else
                    this.NativeResponse.Cookies.Delete(cookie.Name);
            }

            return System.Threading.Tasks.Task.CompletedTask;
        }
    }
}
