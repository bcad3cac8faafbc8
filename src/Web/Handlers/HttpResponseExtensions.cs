/*
 * Copies a caller-owned stream to an HTTP response as a download, in a blocking form and an
 * awaitable form that follow the same steps, and sets cache headers for static files. Each
 * transfer clears already buffered content, turns off output buffering, sets length, type and
 * optional attachment headers, then pumps 64 KiB chunks until the source is exhausted or the
 * client disconnects. The stream is not disposed here; the caller keeps ownership.
 */
using System;
using System.IO;
using System.Threading.Tasks;
namespace Privobex.Web.Handlers
{
    public static class HttpResponseExtensions
    {
        /// <summary>
        /// Passes a null content type, which falls back to application/octet-stream.
        /// </summary>
        public static void TransmitStream(this AhHttpResponse response, Stream stream, string fileName) => TransmitStream(response, stream, fileName, null);

        public static void TransmitStream(this AhHttpResponse response, Stream stream, string fileName, string contentType)
        {
            if (response == null)
                throw new ArgumentNullException(nameof(response));
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));

            // Clearing first drops anything already written, so the body holds only the stream's
            // bytes.
            response.ClearContent();

            // With buffering off, each chunk goes out as it is written instead of the whole file
            // collecting in memory.
            response.BufferOutput = false;
            // Reading Length needs a stream that supports it, such as a seekable one; others throw
            // NotSupportedException here, before any body is sent.
            response.AppendHeader("Content-Length", stream.Length.ToString());
            response.ContentType = !string.IsNullOrEmpty(contentType) ? contentType : "application/octet-stream";

            if (!string.IsNullOrEmpty(fileName))
                response.AppendHeader("Content-Disposition", "attachment; filename=\"" + fileName + "\"");

            byte[] buffer = new byte[0x10000];
            int length = stream.Read(buffer, 0, buffer.Length);

            // Stops when Read returns 0 or the client has gone, so an abandoned download reads no
            // further; a 100 KiB file stream typically takes two writes, of 65,536 and then 36,864
            // bytes.
            while (response.IsClientConnected && length > 0)
            {
                response.OutputStream.Write(buffer, 0, length);
                length = stream.Read(buffer, 0, buffer.Length);
            }
        }

        public static Task TransmitStreamAsync(this AhHttpResponse response, Stream stream, string fileName) => TransmitStreamAsync(response, stream, fileName, null);

        public static async Task TransmitStreamAsync(this AhHttpResponse response, Stream stream, string fileName, string contentType)
        {
            if (response == null)
                throw new ArgumentNullException(nameof(response));
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));

            response.ClearContent();

            response.BufferOutput = false;
            response.AppendHeader("Content-Length", stream.Length.ToString());
            response.ContentType = !string.IsNullOrEmpty(contentType) ? contentType : "application/octet-stream";

            if (!string.IsNullOrEmpty(fileName))
                response.AppendHeader("Content-Disposition", "attachment; filename=\"" + fileName + "\"");

            byte[] buffer = new byte[0x10000];
            int length = await stream.ReadAsync(buffer, 0, buffer.Length);

            // Same loop as the synchronous version, awaiting each read and write so no thread
            // blocks on the I/O.
            while (response.IsClientConnected && length > 0)
            {
                await response.OutputStream.WriteAsync(buffer, 0, length);
                length = await stream.ReadAsync(buffer, 0, buffer.Length);
            }
        }

        /// <summary>
        /// Writes the headers of a cacheable static file: its content type (from the path), public
        /// cacheability, its last modification time, and gzip encoding when the body is compressed.
        /// </summary>
        public static void WriteCacheHeaders(this AhHttpResponse response, string path, DateTime lastModified, bool compressed)
        {
            if (response == null)
                throw new ArgumentNullException(nameof(response));

            response.ContentType = MimeMapping.GetMimeMapping(path);
            response.Cache.SetCacheability(System.Web.HttpCacheability.Public);
            response.Cache.SetLastModified(lastModified);
            if (compressed)
                response.AppendHeader("Content-Encoding", "gzip");
        }
    }
}
