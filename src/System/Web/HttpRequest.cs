/*
 * Presents the native ASP.NET Core request through classic members. Query string, form, headers,
 * URL and files are built on first access and then reused. Each name-value conversion copies the
 * native values into a case-insensitive NameValueCollection. The body can be read buffered or
 * bufferless, and once the bufferless stream has been taken, the buffered one is refused.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using Privobex.IO;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Primitives;

namespace System.Web
{
    public sealed class HttpRequest
    {
        private readonly Lazy<Uri> url;
        private readonly Lazy<NameValueCollection> queryString;
        private readonly Lazy<NameValueCollection> form;
        private readonly Lazy<NameValueCollection> headers;
        private readonly Lazy<HttpFileCollection> files;
        private bool bufferlessInputStream;

        internal HttpRequest(Microsoft.AspNetCore.Http.HttpRequest request)
        {
            this.NativeRequest = request;
            // Url parses the encoded full URL, so a RawUrl that Uri rejects makes the first access
            // of Url throw.
            this.url = new Lazy<Uri>(() => new Uri(this.RawUrl));
            this.queryString = new Lazy<NameValueCollection>(() => Convert(this.NativeRequest.Query));
            // Form and files read the body only when the content type is a form type. Otherwise
            // they return empty results without touching the body.
            this.form = new Lazy<NameValueCollection>(() => this.NativeRequest.HasFormContentType ? Convert(this.NativeRequest.Form) : new NameValueCollection());
            this.headers = new Lazy<NameValueCollection>(() => Convert(this.NativeRequest.Headers));
            this.files = new Lazy<HttpFileCollection>(() => this.NativeRequest.HasFormContentType ? new HttpFileCollection(this.NativeRequest) : HttpFileCollection.Empty);
            this.Cookies = new HttpRequestCookieCollection(request.Cookies);
        }

        /// <summary>
        /// Looks in the query string first, then the form, then ServerVariables, and returns the
        /// first non-null value. ServerVariables starts empty.
        /// </summary>
        public string this[string key] => this.QueryString[key] ?? this.Form[key] ?? this.ServerVariables[key];

        public NameValueCollection ServerVariables { get; } = new NameValueCollection();
        public Microsoft.AspNetCore.Http.HttpRequest NativeRequest { get; }
        public Stream InputStream => this.GetBufferedInputStream();
        public string RawUrl => UriHelper.GetEncodedUrl(this.NativeRequest);
        public Uri Url => this.url.Value;
        public string UserAgent => this.NativeRequest.Headers["User-Agent"];
        public NameValueCollection QueryString => this.queryString.Value;
        public NameValueCollection Form => this.form.Value;
        public NameValueCollection Headers => this.headers.Value;
        public HttpRequestCookieCollection Cookies { get; }
        /// <summary>
        /// Always UTF-8, whatever the request's headers say.
        /// </summary>
        public Text.Encoding ContentEncoding => Text.Encoding.UTF8;
        public string HttpMethod => this.NativeRequest.Method;
        public string ContentType => this.NativeRequest.ContentType;
        /// <summary>
        /// The client's IP address; null when the server does not know it.
        /// </summary>
        public string UserHostAddress => this.NativeRequest.HttpContext.Connection.RemoteIpAddress?.ToString();
        public string Path => this.NativeRequest.Path;
        public Uri UrlReferrer => Uri.TryCreate(this.NativeRequest.Headers["Referer"], UriKind.Absolute, out var uri) ? uri : null;

        /// <summary>
        /// A request counts as local when the remote address equals the local one. With only a
        /// remote address, loopback decides. With neither address it is local, and with only a
        /// local address it is not.
        /// </summary>
        public bool IsLocal
        {
            get
            {
                var conn = this.NativeRequest.HttpContext.Connection;
                if (conn.RemoteIpAddress != null)
                {
                    if (conn.LocalIpAddress != null)
                        return conn.RemoteIpAddress.Equals(conn.LocalIpAddress);
                    return IPAddress.IsLoopback(conn.RemoteIpAddress);
                }

                return conn.RemoteIpAddress == null && conn.LocalIpAddress == null;
            }
        }
        
        public string RedirectLocation
        {
            get => this.NativeRequest.Headers["Location"];
            set => this.NativeRequest.Headers["Location"] = value;
        }

        public HttpFileCollection Files => this.files.Value;

        /// <summary>
        /// Maps the URL path under the content root. With content root /app and URL path /a/b.txt,
        /// the result is /app/a/b.txt on a '/' separator system. Returns null when no environment
        /// or content root is available.
        /// </summary>
        public string PhysicalPath
        {
            get
            {
                var env = NativeRequest.HttpContext.RequestServices.GetService<Microsoft.AspNetCore.Hosting.IWebHostEnvironment>();
                var contentRoot = env?.ContentRootPath;
                if (string.IsNullOrEmpty(contentRoot))
                    return null;

                return IO.Path.Combine(contentRoot, this.Url.AbsolutePath.TrimStart('/', '\\').Replace('/', IO.Path.DirectorySeparatorChar));
            }
        }
        /// <summary>
        /// -1 means the length is unknown because there is no Content-Length header.
        /// </summary>
        public long ContentLength => this.NativeRequest.ContentLength ?? -1;

        /// <summary>
        /// Sets the flag that makes GetBufferedInputStream, and therefore InputStream, throw from
        /// now on.
        /// </summary>
        public Stream GetBufferlessInputStream()
        {
            this.bufferlessInputStream = true;
            return new UndisposableStream(this.NativeRequest.Body);
        }

        public Stream GetBufferlessInputStream(bool disableMaxRequestLength) => this.GetBufferlessInputStream();

        /// <summary>
        /// Turns on buffering on the native request at each call, which makes the body rewindable.
        /// </summary>
        public Stream GetBufferedInputStream()
        {
            if (this.bufferlessInputStream)
                throw new InvalidOperationException();

            this.NativeRequest.EnableBuffering();
            return new UndisposableStream(this.NativeRequest.Body);
        }

        /// <summary>
        /// A key with several values becomes repeated Add calls, and NameValueCollection joins them
        /// with commas on read, so a=1&amp;a=2 reads back as "1,2".
        /// </summary>
        private static NameValueCollection Convert(IEnumerable<KeyValuePair<string, StringValues>> pairs)
        {
            var col = new NameValueCollection(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in pairs)
            {
                foreach (var value in pair.Value)
                {
                    col.Add(pair.Key, value);
                }
            }

            return col;
        }
    }
}
