/*
 * Thin view over one AhHttpContext that forwards server, request and response to that context.
 */
namespace Privobex.Web;

public sealed class AhHttpApplication
{
    internal AhHttpApplication(AhHttpContext context) => this.Context = context;

    public AhHttpServerUtility Server => Context.Server;
    public AhHttpContext Context { get; }
    public AhHttpRequest Request => Context.Request;
    public AhHttpResponse Response => Context.Response;
}
