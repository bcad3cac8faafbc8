namespace Privobex.Web.Handlers.Api;

/// <summary>
/// The base of the API handlers.
/// </summary>
public abstract class StandardApiHandler : IHttpAsyncHandler
{
    public Task ProcessRequestAsync(AhHttpContext context) => this.ProcessRequestInternalAsync(context);

    /// <summary>
    /// Throws a 405 error, with the Allow header set, unless the request uses one of the allowed methods.
    /// </summary>
    public static void EnsureMethod(AhHttpContext context, params string[] allowedMethods)
    {
        ArgumentNullException.ThrowIfNull(context);
        if (!allowedMethods.Contains(context.Request.HttpMethod, StringComparer.OrdinalIgnoreCase))
        {
            context.Response.AppendHeader("Allow", string.Join(", ", allowedMethods));
            throw new HttpException(405, $"Method {context.Request.HttpMethod} is not allowed.");
        }
    }

    protected abstract Task ProcessRequestInternalAsync(AhHttpContext context);
}
