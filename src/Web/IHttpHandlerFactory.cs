#nullable enable

namespace Privobex.Web;

/// <summary>
/// Returns the handler for a request, or null when it has none.
/// </summary>
public interface IHttpHandlerFactory
{
    IHttpAsyncHandler? GetHandler(AhHttpContext context, string requestType, string url, string pathTranslated);
}
