#nullable disable
namespace Privobex.Web.Handlers;

/// <summary>
/// Represents an HTTP handler that serves static content that is stored on a local disk, such as CSS files or
/// resource-based images.
/// </summary>
[Obsolete("Use AhStaticFileHandler instead for development time static file handling.", true)]
public class StaticHandler : Handler
{
    private Func<GetHandlerParams, string> searchDelegate;

    /// <summary>
    /// Initializes a new instance of the StaticHandler class.
    /// </summary>
    public StaticHandler() : this(args => args.PathTranslated)
    {
    }
    /// <summary>
    /// Initializes a new instance of the StaticHandler class.
    /// </summary>
    /// <param name="getPhysicalPath">Method that uses request information to resolve the requested disk path.</param>
    /// <exception cref="ArgumentNullException">The search delegate must not be null.</exception>
    public StaticHandler(Func<GetHandlerParams, string> getPhysicalPath)
    {
        ArgumentNullException.ThrowIfNull(getPhysicalPath);

        this.searchDelegate = getPhysicalPath;
    }

    /// <summary>
    /// Gets the handler for the specified request.
    /// </summary>
    /// <param name="args">Handler arguments.</param>
    /// <returns>
    /// A new instance of <see cref="IHttpAsyncHandler"/> that will handle the request,
    /// or <see langword="null" /> if the handler does not handle the request.
    /// </returns>
    public override IHttpAsyncHandler GetHttpHandler(GetHandlerParams args)
    {
        string requestedDiskPath = this.searchDelegate(args);
        if (FileExists(requestedDiskPath, out var actualDiskPath, out var compressed))
        {
            return new DelegatingHttpHandler(c => ProcessRequest(requestedDiskPath, actualDiskPath, compressed, c), false, false);
        }
        else
            return null;
    }

    private static bool FileExists(string requestedDiskPath, out string actualDiskPath, out bool compressed)
    {
        compressed = false;
        actualDiskPath = requestedDiskPath;
        // When the plain file is missing, a sibling with ".gz" appended is tried, e.g. "site.css"
        // falls back to "site.css.gz".
        if (!System.IO.File.Exists(requestedDiskPath))
        {
            actualDiskPath = actualDiskPath + ".gz";
            if (System.IO.File.Exists(actualDiskPath))
                compressed = true;
            else
                actualDiskPath = null;
        }

        return actualDiskPath != null;
    }
    protected static bool TryCopyDiskStream(System.IO.Stream target, string requestedDiskPath)
    {
        if (!FileExists(requestedDiskPath, out var actualDiskPath, out var compressed))
            return false;

        CopyResourceStream(target, actualDiskPath, compressed);
        return true;
    }

    private static void CopyResourceStream(System.IO.Stream target, string actualDiskPath, bool decompress)
    {
        if (decompress)
        {
            using var input = new System.IO.FileStream(actualDiskPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
            using var decompressor = new System.IO.Compression.GZipStream(input, System.IO.Compression.CompressionMode.Decompress);
            decompressor.CopyTo(target);
        }
        else
        {
            using var input = new System.IO.FileStream(actualDiskPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
            input.CopyTo(target);
        }
    }

    private static void ProcessRequest(string requestedDiskPath, string actualDiskPath, bool compressed, AhHttpContext context)
    {
        var response = context.Response;

        bool supportsCompression = context.Request.GetSupportedCompressionModes().HasFlag(ContentCompression.GZip) && compressed;

        var fileInfo = new System.IO.FileInfo(actualDiskPath);

        var diskWriteTime = fileInfo.LastWriteTime;
        // Milliseconds are dropped because HTTP dates carry whole seconds; otherwise a conditional
        // request would never match and caching would always miss.
        var lastMod = new DateTime(diskWriteTime.Year, diskWriteTime.Month, diskWriteTime.Day, diskWriteTime.Hour, diskWriteTime.Minute, diskWriteTime.Second, 0);
        if (context.EnableCaching(lastMod, null))
            return;

        // Headers use the requested path, not the ".gz" path, so the content type follows the
        // original extension.
        response.WriteCacheHeaders(requestedDiskPath, lastMod, (compressed && supportsCompression));

        // A client without gzip support gets the file decompressed on the fly, with no known
        // length to announce.
        if (compressed && !supportsCompression)
        {
            CopyResourceStream(response.OutputStream, actualDiskPath, true);
        }
        else
        {
            // Only the stored bytes are sent unchanged here, so the file length is the exact body
            // length and output can stream unbuffered.
            response.BufferOutput = false;
            response.AppendHeader("Content-Length", fileInfo.Length.ToString());
            CopyResourceStream(response.OutputStream, actualDiskPath, false);
        }
    }
}
