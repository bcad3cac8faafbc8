/*
 * Adapts an ASP.NET Core HttpResponse to a classic response surface. Output goes by default to a
 * temporary buffer, which CompleteAsync copies to the native body with a matching Content-Length;
 * with buffering off, writes go straight to the native body. Cache settings and cookies are held
 * here and applied by a callback, registered at construction, that runs just before the headers
 * are sent. The buffering mode can change only until OutputStream is first read, and InnerDispose
 * releases the writer and the buffer.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading.Tasks;
using Privobex.IO;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Net.Http.Headers;
using Microsoft.Extensions.Primitives;
using System.Text;
using System.Globalization;
using System.Diagnostics.CodeAnalysis;

namespace Privobex.Web;

public sealed class AhHttpResponse
{
    /// <summary>
    /// Created on the first buffered OutputStream access; callers receive bufferWrapper, never the
    /// buffer itself.
    /// </summary>
    private TemporaryStream buffer;
    private UndisposableStream bufferWrapper;
    /// <summary>
    /// Set on the first OutputStream access, including the one made when Output is first used;
    /// after that BufferOutput can no longer change.
    /// </summary>
    private bool streamAccessed;
    private bool bufferOutput = true;
    private bool isRedirected;
    /// <summary>
    /// Created on first use around the OutputStream and ContentEncoding of that moment; later
    /// changes to either do not reach it.
    /// </summary>
    private readonly Lazy<TextWriter> outputWriter;

    public AhHttpResponseCookieCollection Cookies { get; } = new();
    public Encoding ContentEncoding { get; set; } = TalroVel.UTF8Encoding;
    public AhHttpCachePolicy Cache { get; } = new();
    
    internal AhHttpResponse(HttpResponse response)
    {
        this.NativeResponse = response;
        this.outputWriter = new(() => new StreamWriter(this.OutputStream, this.ContentEncoding));
        response.OnStarting(this.BeforeSendHeadersAsync);
    }

    public HttpResponse NativeResponse { get; }
    /// <summary>
    /// Set when the request is handed on to the next middleware, whose response the header
    /// callback then leaves as it is.
    /// </summary>
    internal bool HandedOn { get; set; }
    public bool BufferOutput
    {
        get => this.bufferOutput;
        set
        {
            if (this.bufferOutput != value)
            {
                // Changing the mode after use would split output between the buffer and the native
                // body.
                if (this.streamAccessed)
                    throw new InvalidOperationException("Cannot enable or disable buffering after using the output stream.");

                this.bufferOutput = value;
            }
        }
    }
    public Stream OutputStream
    {
        get
        {
            this.streamAccessed = true;

            if (this.BufferOutput)
            {
                if (this.bufferWrapper == null)
                {
                    this.buffer = CreateTempStream();
                    this.bufferWrapper = new(this.buffer);
                }

                return this.bufferWrapper;
            }
            else
            {
                // Writes here go straight to the client and may start the response.
                return this.NativeResponse.Body;
            }
        }
    }
    public TextWriter Output => this.outputWriter.Value;
    /// <summary>
    /// Read afresh from the native response on each access; changes are written through to it.
    /// </summary>
    public NameValueCollection Headers => new ResponseHeaderCollection(this.NativeResponse.Headers);
    public string ContentType { get => this.NativeResponse.ContentType ?? string.Empty; [param: AllowNull] set => this.NativeResponse.ContentType = value; }
    public int Expires
    {
        get
        {
            var expires = this.NativeResponse.GetTypedHeaders().Expires;
            // Minutes left until the Expires header, rounded to the nearest whole number (90.4
            // gives 90); 0 without the header, negative once it has passed.
            return System.Convert.ToInt32(expires.HasValue ? expires.Value.Subtract(DateTimeOffset.Now).TotalMinutes : 0);
        }
        set => this.NativeResponse.GetTypedHeaders().Expires = DateTimeOffset.Now.AddMinutes(value);
    }
    /// <summary>
    /// Counts Redirect calls and status codes 301 and 302 only, so a 307 or 308 set directly is not
    /// counted.
    /// </summary>
    public bool IsRequestBeingRedirected => this.isRedirected || this.StatusCode is 301 or 302;
    public bool HeadersWritten => this.NativeResponse.HasStarted;
    public int StatusCode { get => this.NativeResponse.StatusCode; set => this.NativeResponse.StatusCode = value; }
    public string StatusDescription { get => this.NativeResponse.HttpContext.Features.Get<IHttpResponseFeature>().ReasonPhrase; set => this.NativeResponse.HttpContext.Features.Get<IHttpResponseFeature>().ReasonPhrase = value; }
    public bool IsClientConnected => !this.NativeResponse.HttpContext.RequestAborted.IsCancellationRequested;
    public string RedirectLocation { get => this.NativeResponse.Headers.Location.ToString(); set => this.NativeResponse.Headers.Location = value; }

    public void Redirect(string url)
    {
        this.NativeResponse.Redirect(url);
        this.isRedirected = true;
    }
    public void RedirectPermanent(string url)
    {
        this.NativeResponse.Redirect(url, true);
        this.isRedirected = true;
    }
    public void AppendHeader(string name, string value)
    {
        // Content-Length goes to the typed property and long.Parse throws on text that is not a
        // number; any other name replaces an existing value rather than adding one.
        if (string.Equals(name, "Content-Length", StringComparison.OrdinalIgnoreCase))
            this.NativeResponse.ContentLength = long.Parse(value);
        else
            this.NativeResponse.Headers[name] = value;
    }
    public void AddHeader(string name, string value) => this.AppendHeader(name, value);
    public void Clear() => this.ClearContent();
    public void ClearHeaders()
    {
        if (this.NativeResponse.HasStarted)
            throw new InvalidOperationException("Cannot clear headers after they have been sent to the client.");

        this.NativeResponse.Headers.Clear();
        // The redirect flag is reset, but a 301 or 302 status is not, so IsRequestBeingRedirected
        // can stay true.
        this.isRedirected = false;
    }
    public void ClearContent()
    {
        // Before the stream is used there is nothing to clear; without buffering the bytes have
        // already gone to the native body, so clearing throws. Headers are never touched.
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
        // Null or empty text is skipped before the writer is created, so it does not count as
        // using the output stream.
        if (!string.IsNullOrEmpty(value))
        {
            this.Output.Write(value);
        }
    }
    public Task TransmitStreamAsync(Stream stream, string fileName = null, string contentType = null, long? contentLength = null)
    {
        ArgumentNullException.ThrowIfNull(stream);

        // Clearing first stops earlier buffered output from being added before the file, and
        // streaming skips the buffer; the buffer is empty then, so it is left even after earlier
        // output.
        this.ClearContent();
        // Sets the field directly because the BufferOutput setter would throw once the stream has
        // been used.
        this.bufferOutput = false;

        // An explicit length wins; otherwise the stream's length is used when it can seek or is a
        // PositionStream, and Content-Length is left unset when neither holds.
        this.NativeResponse.ContentLength = contentLength ?? (stream.CanSeek || stream is Privobex.IO.PositionStream ? stream.Length : null);
        this.ContentType = !string.IsNullOrEmpty(contentType) ? contentType : "application/octet-stream";
        if (!string.IsNullOrEmpty(fileName))
            this.AppendHeader("Content-Disposition", "attachment; filename=\"" + fileName + "\"");

        // The copy stops if the client aborts; with buffering now off, OutputStream is the native
        // body.
        return stream.CopyToAsync(this.OutputStream, this.NativeResponse.HttpContext.RequestAborted);
    }

    internal void InnerDispose()
    {
        // The writer is disposed before the streams it writes into.
        if (this.outputWriter.IsValueCreated)
            this.outputWriter.Value.Dispose();

        this.bufferWrapper?.Dispose();

        this.buffer?.Dispose();
    }

    internal async Task CompleteAsync()
    {
        // Disposing the writer first pushes its pending text into the buffer before the copy.
        if (this.outputWriter.IsValueCreated)
            this.outputWriter.Value.Dispose();

        // The buffer is copied only while buffering is on and output was written; after
        // TransmitStreamAsync buffering is off and the cleared buffer is skipped.
        if (this.BufferOutput && this.streamAccessed && this.buffer != null)
        {
            this.buffer.Position = 0;
            // For example, 1200 buffered bytes give a Content-Length of 1200.
            this.NativeResponse.ContentLength = this.buffer.Length;
            await this.buffer.CopyToAsync(this.NativeResponse.Body, this.NativeResponse.HttpContext.RequestAborted);
        }

        try
        {
            await this.NativeResponse.CompleteAsync();
        }
        catch
        {
            // can't really do much if it fails to send the response
        }
    }

    private Task BeforeSendHeadersAsync()
    {
        // When the request was handed on, the next middleware's headers are left as they are.
        if (this.HandedOn)
            return Task.CompletedTask;

        // Any Cache-Control set directly on the headers is overwritten: by the policy when
        // Cacheability is set, otherwise by "private".
        if (this.Cache.Cacheability != null)
        {
            this.NativeResponse.GetTypedHeaders().CacheControl = CacheControlHeaderValue.Parse(this.Cache.BuildCacheControl());
        }
        else
        {
            this.NativeResponse.GetTypedHeaders().CacheControl = CacheControlHeaderValue.Parse("private");
        }

        // Last-Modified and ETag come from the policy only when not already set; Last-Modified is
        // written in UTC in RFC 1123 form.
        if (this.Cache.LastModified != null && !this.NativeResponse.Headers.ContainsKey("Last-Modified"))
        {
            this.NativeResponse.Headers.LastModified = this.Cache.LastModified.Value.ToUniversalTime().ToString("R", DateTimeFormatInfo.InvariantInfo);
        }

        if (!string.IsNullOrEmpty(this.Cache.ETag) && !this.NativeResponse.Headers.ContainsKey("ETag"))
        {
            this.NativeResponse.Headers.ETag = this.Cache.ETag;
        }

        foreach (var cookie in this.Cookies)
        {
            // A cookie with a null value is deleted at the client; any other cookie is appended
            // with its own options.
            if (cookie.Value != null)
            {
                this.NativeResponse.Cookies.Append(cookie.Name, cookie.Value, cookie.GetCookieOptions());
            }
            else
            {
                this.NativeResponse.Cookies.Delete(cookie.Name);
            }
        }

        return Task.CompletedTask;
    }
    private static TemporaryStream CreateTempStream() => new(new SlimmerMemoryStream(0), 81920);
}
