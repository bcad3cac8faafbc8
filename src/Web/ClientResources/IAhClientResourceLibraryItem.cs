namespace Privobex.Web.ClientResources;

/// <summary>
/// A resource in an <see cref="AhClientResourceLibrary"/>.
/// </summary>
public interface IAhClientResourceLibraryItem
{
    /// <summary>
    /// Writes the resource as the response, with its content type and caching headers.
    /// </summary>
    Task WriteResourceAsync(AhHttpContext context);
    /// <summary>
    /// Opens the resource's (uncompressed) content.
    /// </summary>
    Stream Open();
}
