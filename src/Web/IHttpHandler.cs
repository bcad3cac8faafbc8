using System.Threading.Tasks;

#nullable enable

namespace Privobex.Web;

/// <summary>
/// Interface for a synchronous HTTP request handler.
/// </summary>
public interface IHttpHandler : IHttpAsyncHandler
{
    void ProcessRequest(AhHttpContext context);

    /// <summary>
    /// Default bridge so synchronous handlers work wherever an async handler is expected; the work
    /// runs inline before a completed task is returned.
    /// </summary>
    Task IHttpAsyncHandler.ProcessRequestAsync(AhHttpContext context)
    {
        this.ProcessRequest(context);
        return Task.CompletedTask;
    }
}
