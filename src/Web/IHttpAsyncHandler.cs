namespace Privobex.Web;

/// <summary>
/// Interface for an asynchronous HTTP request handler.
/// </summary>
public interface IHttpAsyncHandler
{
    Task ProcessRequestAsync(AhHttpContext context);
}
