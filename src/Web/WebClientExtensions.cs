using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Xml.Linq;
namespace Privobex.Web
{
    /// <summary>
    /// Provides extensions to the <see cref="System.Net.WebClient"/> class.
    /// </summary>
    public static class WebClientExtensions
    {
        /// <summary>
        /// Downloads the XML located at the specified web address.
        /// </summary>
        /// <param name="webClient">The web client.</param>
        /// <param name="address">The URL to download the XML from, as a String.</param>
        /// <returns>
        /// XDocument with the downloaded XML.
        /// </returns>
        /// <exception cref="ArgumentNullException">webClient or address is null or empty.</exception>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static XDocument DownloadXml(this WebClient webClient, string address)
        {
            if (webClient == null) throw new ArgumentNullException(nameof(webClient));
            // An empty address is rejected along with a null one, both as ArgumentNullException.
            if (string.IsNullOrEmpty(address)) throw new ArgumentNullException(nameof(address));

            // The response stream is disposed once the document is loaded, including when
            // XDocument.Load throws on malformed XML.
            using (Stream downloadStream = webClient.OpenRead(address))
            {
                return XDocument.Load(downloadStream);
            }
        }
    }
}
