using System.Web;

namespace Privobex.Web.Handlers
{
    /// <summary>
    /// Represents a handler function that creates instances of handlers
    /// </summary>
    /// <param name="args">Arguments of the handler request</param>
    /// <returns>An instances of IHttpHandler</returns>
    public delegate IHttpAsyncHandler GetHandlerDelegate(GetHandlerParams args);

    /// <summary>
    /// Processes the request directly against the HTTP context, without creating a handler
    /// instance.
    /// </summary>
    public delegate void ProcessRequestDelegate(AhHttpContext context);
}
