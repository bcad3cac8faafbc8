namespace Privobex.Web;

/// <summary>
/// Content encodings for a response.
/// </summary>
[Flags]
public enum ContentCompression
{
    None = 0,
    GZip = 1,
    Deflate = 2,
    Brotli = 4,
    All = GZip | Deflate | Brotli
}
