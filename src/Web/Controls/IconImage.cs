/*
 * Image control whose URL points at an icon served by this class's own request handler.
 * GetIconImageUrl builds that URL from the handler delegate's URL, the icon's assembly name and
 * its resource name for the given dimensions. ProcessImageRequest parses those two segments back
 * out and finds a loaded assembly that is, or references, the icon assembly. It then streams the
 * embedded image with caching support. The ETag and last-modified values come from the icon
 * assembly's version and file time, so they change when that assembly is replaced.
 */
using System;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.Licensing;
using Privobex.Icons;
using Privobex.Web.ClientResources;
using Privobex.Web.ClientResources.TalroVelCR;
using Privobex.Web.Handlers;

namespace Privobex.Web.Controls
{
    [Undisclosed]
    public class IconImage : Image
    {
        /// <summary>
        /// Read once per process from the icon assembly's file and used as the last-modified time
        /// of every served icon.
        /// </summary>
        static readonly DateTime LastModifiedTime = File.GetLastWriteTime(typeof(Icon).Assembly.Location);
        /// <summary>
        /// The version and resource name are wrapped in quotes, as an ETag value requires; "{0}"
        /// receives the resource name.
        /// </summary>
        static readonly string ETagFormat = "\"" + typeof(Icon).Assembly.GetName().Version + "{0}\"";

        public Icon Icon { get; set; }
        public IconDimensions IconDimensions { get; set; }

        public static string GetIconImageUrl(Icon icon, IconDimensions dimensions) 
        {
            if (icon == null)
                throw new ArgumentNullException("icon");
            if (dimensions == null)
                throw new ArgumentNullException("dimensions");

            // Spaces in the resource name become %20 so the URL stays valid; the request handler
            // URL-decodes both segments again.
            return DynamicHttpHandling.GetProcessRequestDelegateUrl(ProcessImageRequest).TrimEnd('/') + "/" + icon.GetType().Assembly.GetName().Name
                + "/" + icon.GetResourceName(dimensions).Replace(" ", "%20");
        }

        [LicenseNotRequired]
        public static void ProcessImageRequest(HttpContext context)
        {
            // Everything after "/ProcessImageRequest/" is split at the first slash only:
            // "Asm/sub/img.png" gives assembly "Asm" and resource "sub/img.png".
            var parts = context.Request.Url.AbsolutePath.Substring(context.Request.Url.AbsolutePath.IndexOf("/ProcessImageRequest/") + "/ProcessImageRequest/".Length)
                .Trim('/').Split(new char[]{'/'}, 2);

            if(parts.Length != 2)
                throw new InvalidOperationException("Invalid Resource URL");

            var assembly = FindIconAssembly(HttpUtility.UrlDecode(parts[0]));
            string resourceName = HttpUtility.UrlDecode(parts[1]);
            string mimeType = MimeMapping.GetMimeMapping(resourceName);
            // Unknown assemblies and non-image resources get a 404 instead of a stream.
            if (assembly == null || mimeType == null || !mimeType.StartsWith("image/", StringComparison.OrdinalIgnoreCase))
            {
                context.Response.StatusCode = 404;
                return;
            }

            string eTag = string.Format(ETagFormat, resourceName);

            context.Response.ContentType = mimeType;

            // When EnableCaching returns true, the method stops here and writes no body.
            if (AssemblyGeneratedCacheableContent.EnableCaching(context, LastModifiedTime, eTag))
                return;

            using (var stream = Privobex.Icons.Icon.GetIconStream(assembly, resourceName))
            {
                // A resource the assembly does not contain leaves the response empty.
                if (stream == null)
                    return;

                // The resource is copied in 4096-byte chunks until Read returns 0.
                const int bufferLength = 4096;
                var buffer = new byte[bufferLength];
                int bytesRead = stream.Read(buffer, 0, bufferLength);
                while (bytesRead > 0)
                {
                    context.Response.OutputStream.Write(buffer, 0, bytesRead);
                    bytesRead = stream.Read(buffer, 0, bufferLength);
                }
            }
        }

        /// <summary>
        /// Returns the first loaded assembly whose simple name matches case-insensitively and which
        /// is either the icon assembly or references it; otherwise null, which the caller turns
        /// into a 404.
        /// </summary>
        private static Assembly FindIconAssembly(string name)
        {
            var iconAssembly = typeof(Icon).Assembly;
            string iconAssemblyName = iconAssembly.GetName().Name;
            foreach (var candidate in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!string.Equals(candidate.GetName().Name, name, StringComparison.OrdinalIgnoreCase))
                    continue;
                if (candidate == iconAssembly)
                    return candidate;
                foreach (var reference in candidate.GetReferencedAssemblies())
                {
                    if (string.Equals(reference.Name, iconAssemblyName, StringComparison.OrdinalIgnoreCase))
                        return candidate;
                }
            }

            return null;
        }

        /// <summary>
        /// The URL is always derived from Icon and IconDimensions; both must be set or
        /// GetIconImageUrl throws.
        /// </summary>
        public override string ImageUrl
        {
            get
            {
                return GetIconImageUrl(this.Icon, this.IconDimensions);
            }
            set
            {
                throw new InvalidOperationException("ImageUrl cannot be set directly.");
            }
        }
    }
}
