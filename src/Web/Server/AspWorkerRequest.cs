/*
 * Adapts an HttpListenerContext to the HttpWorkerRequest contract, so the ASP.NET runtime reads
 * the request and writes the response through an HttpListener connection. Request data comes
 * straight from context.Request, while status, headers and body go to context.Response. The
 * virtual and physical application directories given to the constructor drive path mapping:
 * GetFilePath may append Default.aspx, and GetFilePathTranslated, GetPathInfo and MapPath build on
 * that result or on the raw local path. Two fields track chunked responses so that chunk-size
 * lines written by the runtime are consumed rather than copied into the body.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Web;
using System.Globalization;
using Microsoft.Win32.SafeHandles;

namespace Privobex.Web.Server
{
    internal sealed class AspWorkerRequest : HttpWorkerRequest
    {
        private HttpListenerContext context;
        private string virtualDir;
        private string physicalDir;
        private bool useDefaultPages;
        /// <summary>
        /// Set once any Transfer-Encoding header is sent and never cleared for this request.
        /// </summary>
        private bool isResponseChunked;
        /// <summary>
        /// Bytes still expected in the current chunk; zero means the next SendResponseFromMemory
        /// call is read as a hex chunk-size line.
        /// </summary>
        private int chunkSizeRemaining;
        private bool allowSetHeaderWwwAuthenticate;

        public AspWorkerRequest(HttpListenerContext context, string virtualDir, string physicalDir, bool useDefaultPages, bool allowSetHeaderWwwAuthenticate)
        {
            this.context = context;
            this.virtualDir = virtualDir;
            this.physicalDir = physicalDir;
            this.useDefaultPages = useDefaultPages;
            this.allowSetHeaderWwwAuthenticate = allowSetHeaderWwwAuthenticate;
        }

        public override void EndOfRequest()
        {
            // Closing can fail after the client has gone; that HttpListenerException is swallowed
            // so ending the request does not throw.
            try
            {
                context.Response.OutputStream.Close();
                context.Response.Close();
            }
            catch (HttpListenerException)
            {
            }
        }

        public override void FlushResponse(bool finalFlush)
        {
            context.Response.OutputStream.Flush();
        }

        public override string GetHttpVerbName()
        {
            return context.Request.HttpMethod;
        }

        public override string GetHttpVersion()
        {
            // ToString(2) keeps major and minor only, so protocol version 1.1 gives "HTTP/1.1".
            return "HTTP/" + context.Request.ProtocolVersion.ToString(2);
        }

        public override string GetLocalAddress()
        {
            return context.Request.LocalEndPoint.Address.ToString();
        }

        public override int GetLocalPort()
        {
            return context.Request.LocalEndPoint.Port;
        }

        public override string GetQueryString()
        {
            var url = context.Request.RawUrl;
            var index = url.IndexOf('?');
            // "/a?x=1" gives "x=1"; a URL without '?' or ending in '?' gives an empty string.
            if (index >= 0 && index < url.Length - 1)
                return url.Substring(index + 1);

            return string.Empty;
        }

        public override string GetRawUrl()
        {
            return context.Request.RawUrl;
        }

        public override string GetRemoteAddress()
        {
            return context.Request.RemoteEndPoint.Address.ToString();
        }

        public override int GetRemotePort()
        {
            return context.Request.RemoteEndPoint.Port;
        }

        public override string GetUriPath()
        {
            return context.Request.Url.LocalPath;
        }

        public override void SendKnownResponseHeader(int index, string value)
        {
            if (index == HttpWorkerRequest.HeaderContentLength)
            {
                // The value must parse as a whole number, for example "1234" sets ContentLength64
                // to 1234.
                context.Response.ContentLength64 = long.Parse(value);
            }
            else if (index == HttpWorkerRequest.HeaderTransferEncoding)
            {
                // SendChunked is true only for the exact value "chunked", but the flag is set for
                // any value, which makes SendResponseFromMemory start reading size lines.
                context.Response.SendChunked = value == "chunked";
                this.isResponseChunked = true;
            }
            else
            {
                // Fetches the non-public InnerCollection property of WebHeaderCollection by
                // reflection and writes the value straight into it instead of through the public
                // indexer; the property must exist at run time for this call to succeed.
                if (this.allowSetHeaderWwwAuthenticate && index == HttpWorkerRequest.HeaderWwwAuthenticate)
                {
                    // custom disable automatic encoding of header value
                    var innerCollection = (NameValueCollection)typeof(WebHeaderCollection).GetProperty("InnerCollection", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(context.Response.Headers, null);
                    innerCollection[HttpWorkerRequest.GetKnownResponseHeaderName(index)] = value;
                    return;
                }

                // Other known headers are set by their standard name through the public indexer.
                context.Response.Headers[GetKnownResponseHeaderName(index)] = value;
            }
        }

        public override void SendResponseFromFile(IntPtr handle, long offset, long length)
        {
            // Passing false for ownsHandle leaves the caller's handle open when the stream is
            // disposed.
            using (var file = new FileStream(new SafeFileHandle(handle, false), FileAccess.Read))
            {
                file.Position = offset;

                // The whole range is buffered in one array sized by length, then written to the
                // output in one call.
                var bytes = new byte[length];
                file.Read(bytes, 0, bytes.Length);

                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }
        }

        public override void SendResponseFromFile(string filename, long offset, long length)
        {
            using (var file = File.OpenRead(filename))
            {
                file.Position = offset;

                var bytes = new byte[length];
                file.Read(bytes, 0, bytes.Length);

                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }
        }

        public override void SendResponseFromMemory(byte[] data, int length)
        {
            if (this.isResponseChunked)
            {
                // With the count at zero the data is taken as a size line, such as "1A\r\n", which
                // parses as hex to 26 and is stored, and nothing is written; later calls subtract
                // their length and are written.
                if (this.chunkSizeRemaining == 0)
                {
                    int newChunkSizeRemaining;
                    // A line that fails to parse is dropped and the count stays zero; a bare CR/LF
                    // trims to empty and is dropped this way.
                    if (!int.TryParse(Encoding.UTF8.GetString(data, 0, length).TrimEnd('\r', '\n'), NumberStyles.HexNumber, CultureInfo.CurrentCulture.NumberFormat, out newChunkSizeRemaining))
                        return;

                    this.chunkSizeRemaining = newChunkSizeRemaining;
                    return;
                }
                else
                {
                    this.chunkSizeRemaining -= length;
                }
            }

            // A write failure from a departed client is swallowed rather than ending the request
            // with an exception.
            try
            {
                context.Response.OutputStream.Write(data, 0, length);
            }
            catch (HttpListenerException)
            {
            }
        }

        public override void SendStatus(int statusCode, string statusDescription)
        {
            context.Response.StatusCode = statusCode;
            context.Response.StatusDescription = statusDescription;
        }

        public override void SendUnknownResponseHeader(string name, string value)
        {
            context.Response.Headers[name] = value;
        }

        public override void CloseConnection()
        {
            base.CloseConnection();
        }

        public override string GetAppPath()
        {
            return virtualDir;
        }

        public override string GetAppPathTranslated()
        {
            return physicalDir;
        }

        public override int ReadEntityBody(byte[] buffer, int size)
        {
            // Returns the number of bytes read, 0 at the end of the body.
            return context.Request.InputStream.Read(buffer, 0, size);
        }

        public override string GetUnknownRequestHeader(string name)
        {
            return context.Request.Headers[name];
        }

        public override string[][] GetUnknownRequestHeaders()
        {
            var headers = context.Request.Headers;
            int count = headers.Count;
            var list = new List<string[]>(count);
            for (int i = 0; i < count; i++)
            {
                var name = headers.GetKey(i);
                // Only headers without a known-header index are returned, each as a name and value
                // pair; known headers are served by GetKnownRequestHeader.
                if (HttpWorkerRequest.GetKnownRequestHeaderIndex(name) == -1)
                {
                    var value = headers.Get(i);
                    list.Add(new string[] { name, value });
                }
            }

            return list.ToArray();
        }

        public override string GetKnownRequestHeader(int index)
        {
            // User-Agent comes from its dedicated property; every other index is looked up by its
            // standard header name.
            if (index == HttpWorkerRequest.HeaderUserAgent)
                return context.Request.UserAgent;

            return context.Request.Headers[GetKnownRequestHeaderName(index)];
        }

        public override string GetServerVariable(string name)
        {
            // Only these four names are answered here; any other name gives null.
            switch (name)
            {
                case "HTTPS":
                    return context.Request.IsSecureConnection ? "on" : "off";
                case "HTTP_USER_AGENT":
                    return context.Request.Headers["User-Agent"];
                case "LOGON_USER":
                    // A missing user or identity gives null instead of throwing.
                    return context.User?.Identity?.Name;
                case "SERVER_SOFTWARE":
                    // The value is built from the major and minor version of this assembly, for
                    // example "Privobex-IWS/4.5".
                    return "Privobex-IWS/" + typeof(AspWorkerRequest).Assembly.GetName().Version.ToString(2);
            }

            return null;
        }

        public override string GetFilePath()
        {
            var path = context.Request.Url.LocalPath;

            // A path whose last segment has no dot is taken as a directory: "/app/docs" becomes
            // "/app/docs/Default.aspx", and "/app/a.b/docs" does too, because its dot comes before
            // the last slash.
            if (useDefaultPages)
            {
                var pos = path.LastIndexOf('.');
                if (pos < 0 || pos < path.LastIndexOf('/'))
                {
                    if (!path.EndsWith("/"))
                        path += "/";
                    return path + "Default.aspx";
                }
            }

            return path;
        }

        public override string GetFilePathTranslated()
        {
            var filePath = GetFilePath();
            // Expects the file path to begin with the virtual directory: virtualDir "/app" with
            // "/app/x/y.aspx" gives "\x\y.aspx", and the result is physicalDir combined with
            // "x\y.aspx".
            filePath = filePath.Substring(this.virtualDir.Length);
            filePath = filePath.Replace('/', '\\');
            // The leading separator is trimmed so Path.Combine does not take the part as rooted.
            return Path.Combine(this.physicalDir, filePath.TrimStart('\\'));
        }

        public override string GetPathInfo()
        {
            var filePath = GetFilePath();
            var localPath = context.Request.Url.LocalPath;
            // A default page appended to the file path makes it longer than the local path, and
            // then there is no path info either.
            if (filePath.Length >= localPath.Length)
            {
                return "";
            }
            else
            {
                return localPath.Substring(filePath.Length);
            }
        }

        public override IntPtr GetUserToken()
        {
            if (context.User == null)
                return base.GetUserToken();

            // Identities that are not Windows identities fall back to the base token.
            if (!(context.User.Identity is WindowsIdentity identity))
                return base.GetUserToken();

            return identity.Token;
        }

        public override void SendCalculatedContentLength(long contentLength)
        {
            context.Response.ContentLength64 = contentLength;
        }

        public override void SendCalculatedContentLength(int contentLength)
        {
            context.Response.ContentLength64 = contentLength;
        }

        public override string MapPath(string virtualPath)
        {
            if (string.IsNullOrEmpty(virtualPath))
                return this.physicalDir;

            // A full virtual path has the application's virtual directory taken off first.
            var appDir = this.virtualDir.TrimEnd('/');
            // With virtualDir "/app/", the prefix "/app" matches "/App/img/a.png"
            // case-insensitively, leaving "/img/a.png"; a path outside the app is kept whole and
            // mapped under physicalDir.
            if (virtualPath.StartsWith(appDir + "/", StringComparison.OrdinalIgnoreCase))
                virtualPath = virtualPath.Substring(appDir.Length);
            var localPath = virtualPath.Replace('/', Path.DirectorySeparatorChar);

            // Separators are trimmed at both ends so Path.Combine does not treat the part as
            // rooted and drop physicalDir.
            return Path.Combine(this.physicalDir, localPath.Trim(Path.DirectorySeparatorChar));
        }
    }
}
