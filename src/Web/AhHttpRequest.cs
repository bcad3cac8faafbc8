/*
 * Adapts an ASP.NET Core HttpRequest to a classic request surface: URL, query string, form,
 * headers, cookies, files and body streams. Query, form, headers, URL and files are built on first
 * access and then cached for the request, so later changes to the native request are not seen. The
 * body is read either buffered or bufferless; once the bufferless stream is taken, buffered access
 * throws and the form parse no longer enables buffering.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Privobex.IO;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Primitives;

namespace Privobex.Web;

public sealed partial class AhHttpRequest
{
    private readonly Lazy<Uri> url;
    private readonly Lazy<NameValueCollection> queryString;
    private readonly Lazy<NameValueCollection> form;
    private readonly Lazy<NameValueCollection> headers;
    private readonly Lazy<AhHttpFileCollection> files;
    /// <summary>
    /// Set by GetBufferlessInputStream and never reset; IsBuffered is its inverse.
    /// </summary>
    private bool bufferlessInputStream;

    /// <summary>
    /// Starts empty and is the last place the string indexer looks.
    /// </summary>
    public NameValueCollection ServerVariables { get; } = new();

    internal AhHttpRequest(HttpRequest request)
    {
        NativeRequest = request;
        // RawUrl is always absolute, so the Uri can be built without a base.
        this.url = new(() => new(this.RawUrl));
        this.queryString = new(() => Convert(this.NativeRequest.Query));
        this.form = new(() =>
        {
            // Request.Form throws for content types that are not forms, so those requests get an
            // empty collection instead.
            if (!this.NativeRequest.HasFormContentType)
                return new();

            // The body is buffered before the form is parsed, so that it can be read again.
            if (this.IsBuffered)
                this.NativeRequest.EnableBuffering();

            return Convert(this.NativeRequest.Form);
        });
        this.headers = new(() => Convert(this.NativeRequest.Headers));
        // Requests that are not forms share the empty collection and never touch Request.Form.
        this.files = new(() => this.NativeRequest.HasFormContentType ? new(this.NativeRequest) : AhHttpFileCollection.Empty);
        this.Cookies = new(request.Cookies);
    }

    /// <summary>
    /// The first non-null match wins; a key repeated in one source comes back comma-joined, so
    /// ?id=1&amp;id=2 gives "1,2". Reading Form here parses the body of form requests.
    /// </summary>
    public string this[string key] => this.QueryString[key] ?? this.Form[key] ?? this.ServerVariables[key];

    public HttpRequest NativeRequest { get; }
    public Stream InputStream => this.GetBufferedInputStream();
    public string RawUrl
    {
        get
        {
            var request = this.NativeRequest;
            return UriHelper.BuildAbsolute(request.Scheme, request.Host.HasValue ? request.Host : new HostString("127.0.0.1"), request.PathBase, request.Path, request.QueryString);
        }
    }
    public Uri Url => this.url.Value;
    public string UserAgent => this.NativeRequest.Headers.UserAgent.ToString();
    public NameValueCollection QueryString => this.queryString.Value;
    public NameValueCollection Form => this.form.Value;
    public NameValueCollection Headers => this.headers.Value;
    public AhHttpRequestCookieCollection Cookies { get; }
    public Encoding ContentEncoding => Encoding.UTF8;
    public string HttpMethod => this.NativeRequest.Method;
    public string ContentType => this.NativeRequest.ContentType;
    public string UserHostAddress => this.NativeRequest.Host.ToString();
    /// <summary>
    /// Falls back to the Host header when the remote address is unknown.
    /// </summary>
    public string UserIpAddress => this.NativeRequest.HttpContext?.Connection?.RemoteIpAddress?.ToString() ?? this.NativeRequest.Host.ToString();
    public string Path => this.NativeRequest.Path;
    public Uri UrlReferrer => Uri.TryCreate(this.NativeRequest.Headers.Referer, UriKind.Absolute, out var referrer) ? referrer : null;
    public bool IsLocal
    {
        get
        {
            var connection = this.NativeRequest.HttpContext.Connection;
            // With both addresses known the request is local when they are equal; with only the
            // remote known, when it is a loopback address.
            if (connection.RemoteIpAddress != null)
            {
                return connection.LocalIpAddress != null
                    ? connection.RemoteIpAddress.Equals(connection.LocalIpAddress)
                    : IPAddress.IsLoopback(connection.RemoteIpAddress);
            }

            // Only reached when RemoteIpAddress is null, so this is true exactly when
            // LocalIpAddress is also null.
            return connection.RemoteIpAddress == null && connection.LocalIpAddress == null;
        }
    }
    public string RedirectLocation { get => this.NativeRequest.Headers.Location; set => this.NativeRequest.Headers.Location = value; }
    public AhHttpFileCollection Files => this.files.Value;
    public string PhysicalPath
    {
        get
        {
            // Null when no IWebHostEnvironment is registered or its content root is empty.
            var root = this.NativeRequest.HttpContext.RequestServices.GetService<IWebHostEnvironment>()?.ContentRootPath;
            if (string.IsNullOrEmpty(root))
                return null;

            // Leading slashes are removed so Path.Combine does not take the URL path as rooted and
            // drop the root; /img/a.png under root R gives R/img/a.png with the platform
            // separator.
            return System.IO.Path.Combine(root, this.Url.AbsolutePath.TrimStart('/', '\\').Replace('/', System.IO.Path.DirectorySeparatorChar));
        }
    }
    /// <summary>
    /// -1 when the request has no Content-Length header.
    /// </summary>
    public long ContentLength => this.NativeRequest.ContentLength ?? -1;
    public bool IsBuffered => !this.bufferlessInputStream;

    public Stream GetBufferlessInputStream()
    {
        // From here on GetBufferedInputStream throws and the form parse skips EnableBuffering.
        this.bufferlessInputStream = true;
        return new UndisposableStream(this.NativeRequest.Body);
    }

    public Stream GetBufferedInputStream()
    {
        if (this.bufferlessInputStream)
            throw new InvalidOperationException();

        // EnableBuffering makes Body seekable, so the body can be read again, for example after
        // the form has been parsed.
        this.NativeRequest.EnableBuffering();

        return new UndisposableStream(this.NativeRequest.Body);
    }

    public ContentCompression GetSupportedCompressionModes()
    {
        var mode = ContentCompression.None;

        var encodings = this.Headers["Accept-Encoding"];
        if (!string.IsNullOrWhiteSpace(encodings))
        {
            // Splits on commas and the spaces around them, then matches gzip, deflate and br
            // case-insensitively; "gzip, br" gives GZip | Brotli, while an entry with parameters
            // such as "gzip;q=0.5" matches nothing and is skipped.
            var parts = AcceptEncodingRegex().Split(encodings);
            foreach (var part in parts)
            {
                if (part.Equals("gzip", StringComparison.OrdinalIgnoreCase))
                    mode |= ContentCompression.GZip;
                else if (part.Equals("deflate", StringComparison.OrdinalIgnoreCase))
                    mode |= ContentCompression.Deflate;
                else if (part.Equals("br", StringComparison.OrdinalIgnoreCase))
                    mode |= ContentCompression.Brotli;
            }
        }

        return mode;
    }

    private static NameValueCollection Convert(IEnumerable<KeyValuePair<string, StringValues>> pairs)
    {
        // Keys compare case-insensitively, and each value of a multi-valued key is added on its
        // own so none is lost.
        var nvc = new NameValueCollection(StringComparer.OrdinalIgnoreCase);
        foreach (var pair in pairs)
        {
            foreach (var value in pair.Value)
                nvc.Add(pair.Key, value);
        }

        return nvc;
    }

    [GeneratedRegex(@"\s*,\s*", RegexOptions.Compiled)]
    private static partial Regex AcceptEncodingRegex();
}
