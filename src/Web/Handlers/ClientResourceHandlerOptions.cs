using System;
using System.IO;
using Privobex.Web.ClientResources;

namespace Privobex.Web.Handlers
{
    /// <summary>
    /// Options for using ClientResourceHandler.
    /// </summary>
    public sealed class ClientResourceHandlerOptions
    {
        private string diskPath;
        private string baseResourcesUrl;
        private SearchDelegate getDiskPath;
        private Func<string, string> formatResourceUrl;

        /// <summary>Initialize a new instance of the <see cref="ClientResourceHandlerOptions"/> class.</summary>
        public ClientResourceHandlerOptions()
        {
            // Defaults: 404 on a miss, base URL "/resources", disk path from the request, and the
            // embedded zip.
            this.Throw404Error = true;
            this.BaseResourcesUrl = "/resources";
            this.DiskPath = null;
            this.GetZipStream = () => typeof(TalroVel).Assembly.GetManifestResourceStream(
                "Privobex.Web.ClientResources.Embedded.zip");
        }

        /// <summary>
        /// Gets or sets the search path for useing the <see cref="SearchMode.SearchDisk"/> search mode of <see cref="ClientResourceHandler"/>.
        /// </summary>
        public SearchDelegate GetDiskPath
        {
            get
            {
                return this.getDiskPath;
            }
            // Setting a custom search delegate clears DiskPath, so DiskPath no longer describes
            // the search path.
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");

                this.diskPath = null;
                this.getDiskPath = value;
            }
        }
        /// <summary>
        /// Gets or sets a function that formats resource urls (for use as the key for the search dictionary).
        /// </summary>
        public Func<string, string> FormatResourcesUrl
        {
            get
            {
                return this.formatResourceUrl;
            }
            // Setting a custom formatter clears BaseResourcesUrl in the same way.
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");

                this.baseResourcesUrl = null;
                this.formatResourceUrl = value;
            }
        }
        /// <summary>
        /// Gets or sets the physical path for useing the <see cref="SearchMode.SearchDisk"/> search mode of <see cref="ClientResourceHandler"/>.
        /// </summary>
        public string DiskPath
        {
            get
            {
                return this.diskPath;
            }
            // A blank path falls back to the request's translated path; otherwise this fixed path
            // is used.
            set
            {
                this.diskPath = value;

                if (string.IsNullOrWhiteSpace(value))
                {
                    this.getDiskPath = args => args.PathTranslated;
                }
                else
                {
                    // Reads the field at call time, so later changes to DiskPath take effect.
                    this.getDiskPath = args => this.diskPath;
                }
            }
        }
        /// <summary>
        /// Gets or sets the base resources URL.
        /// </summary>
        public string BaseResourcesUrl
        {
            get
            {
                return this.baseResourcesUrl;
            }
            // Null becomes "", and URLs are cut by the base length, so "/resources/a.js" becomes
            // "a.js".
            set
            {
                this.baseResourcesUrl = value ?? "";
                // The URL is assumed to begin with the base; a shorter URL makes Substring throw.
                this.formatResourceUrl = (s) => s.Substring(this.baseResourcesUrl.Length).TrimStart('/');
            }
        }
        /// <summary>Gets a <see cref="Stream"/> that provides access to a zip archive of the client resources.</summary>
        public Func<Stream> GetZipStream { get; set; }
        /// <summary>Gets or sets a value indicating whether to throw a 404 error if the client resource cannot be located.</summary>
        public bool Throw404Error { get; set; }
    }
}
