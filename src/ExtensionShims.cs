using System;
using System.IO;
using System.Web;

namespace Privobex
{
    internal static class ExtensionShims
    {
        /// <summary>
        /// Redirect is told not to end the response, so the status set after it is sent as 301
        /// rather than the default 302.
        /// </summary>
        public static void RedirectPermanent(this HttpResponse response, string url)
        {
            if (response == null) throw new ArgumentNullException("response");
            if (url == null) throw new ArgumentNullException("url");

            response.Redirect(url, false);
            response.StatusCode = 301;
        }

        /// <summary>
        /// Copies from the current position until Read returns zero; neither stream is flushed,
        /// closed or rewound.
        /// </summary>
        public static void CopyTo(this Stream stream, Stream destination)
        {
            if (stream == null) throw new ArgumentNullException("stream");
            if (destination == null) throw new ArgumentNullException("destination");

            byte[] buffer = new byte[4096];
            int bytes = stream.Read(buffer, 0, buffer.Length);
            while (bytes > 0)
            {
                destination.Write(buffer, 0, bytes);
                bytes = stream.Read(buffer, 0, buffer.Length);
            }
        }
    }
}
