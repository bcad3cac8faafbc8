using System.Runtime.CompilerServices;

namespace Privobex.Web.Handlers;

/// <summary>
/// A page-free HTTP handler that presents static file content from a root directory.
/// </summary>
public sealed class AhStaticFileHandler : Handler
{
    private readonly string rootPath;

    /// <summary>
    /// Initializes a new instance of the <see cref="AhStaticFileHandler"/> class.
    /// </summary>
    /// <param name="rootPath">Physical directory path to the root where files are being hosted.</param>
    public AhStaticFileHandler(string rootPath)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(rootPath);

        if (!Path.IsPathRooted(rootPath))
            throw new ArgumentException("Path must be rooted.");

        this.rootPath = rootPath;
    }

    /// <summary>
    /// Creates an instance of <see cref="AhStaticFileHandler"/> using caller information.
    /// </summary>
    /// <param name="projectFilePath">Automatically generated argument by the runtime that allows it to locate the actual source C# file
    /// which has the call to this method.</param>
    /// <returns>Created instance.</returns>
    public static AhStaticFileHandler Create([CallerFilePath] string? projectFilePath = null)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(projectFilePath);

        var rootPath = Path.GetDirectoryName(projectFilePath);
        return new AhStaticFileHandler(rootPath!);
    }

    /// <summary>
    /// Sends ProcessRequest or ProcessRequestAsync as a response.
    /// </summary>
    /// <param name="args">Rendering information.</param>
    /// <returns>Handler.</returns>
    public override IHttpAsyncHandler? GetHttpHandler(GetHandlerParams args)
    {
        var normalized = args.Context.Request.Url.AbsolutePath
            .TrimStart('/')
            .Replace('/', Path.DirectorySeparatorChar);

        // A path that resolves outside the root, such as a rooted one that Path.Combine would take
        // in place of the root, is not served.
        var root = Path.TrimEndingDirectorySeparator(Path.GetFullPath(this.rootPath)) + Path.DirectorySeparatorChar;
        var file = new FileInfo(Path.GetFullPath(Path.Combine(root, normalized)));
        if (file.Exists && file.FullName.StartsWith(root, StringComparison.Ordinal))
            return new FileHandler(file);

        return null;
    }

    private sealed class FileHandler : IHttpResourceHandler, IHttpAsyncHandler
    {
        private readonly FileInfo info;

        public FileHandler(FileInfo info)
        {
            this.info = info;
        }

        public async Task ProcessRequestAsync(AhHttpContext context)
        {
            var stream = this.info.Open(new FileStreamOptions
            {
                Access = FileAccess.Read,
                Mode = FileMode.Open,
                Options = FileOptions.Asynchronous | FileOptions.SequentialScan
            });

            await using (stream) 
                await context.Response.TransmitStreamAsync(
                    stream,
                    Path.GetFileName(this.info.Name),
                    MimeMapping.GetMimeMapping(this.info.Name)
                );
        }
    }
}
