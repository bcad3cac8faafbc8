using Microsoft.AspNetCore.StaticFiles;

namespace Privobex.Web;

/// <summary>
/// Maps file names to content types.
/// </summary>
public static class MimeMapping
{
    private static readonly FileExtensionContentTypeProvider provider = new();

    /// <summary>
    /// Returns the content type for the file name's extension, or application/octet-stream.
    /// </summary>
    public static string GetMimeMapping(string fileName)
    {
        ArgumentNullException.ThrowIfNull(fileName);
        return provider.TryGetContentType(fileName, out var contentType) ? contentType : "application/octet-stream";
    }
}
