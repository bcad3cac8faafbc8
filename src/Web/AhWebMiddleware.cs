using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.Logging;
using Privobex.Web.Handlers;

#nullable enable

namespace Privobex.Web;

/// <summary>
/// Serves a request through the handler that <see cref="DynamicHttpHandling"/> finds for it, or
/// hands it on to the next middleware when there is none.
/// </summary>
internal sealed class AhWebMiddleware(RequestDelegate next, ILogger<AhWebMiddleware> logger)
{
    private static readonly IHttpHandlerFactory handlerFactory = new DynamicHttpHandling();

    public async Task InvokeAsync(HttpContext nativeContext)
    {
        // Synchronous handlers and request-body reads do synchronous I/O.
        if (nativeContext.Features.Get<IHttpBodyControlFeature>() is { } bodyControl)
            bodyControl.AllowSynchronousIO = true;

        var context = new AhHttpContext(nativeContext);
        context.ApplicationInstance = new AhHttpApplication(context);
        AhHttpContext.Current = context;
        try
        {
            var handler = handlerFactory.GetHandler(context, context.Request.HttpMethod, nativeContext.Request.Path.Value ?? "/", context.Request.PhysicalPath);
            if (handler is null)
            {
                await next(nativeContext);
                return;
            }

            try
            {
                context.Handler = handler;
                await handler.ProcessRequestAsync(context);

                // Server.Transfer only records its target; each target runs here in turn.
                while (context.TransferTarget is { } target)
                {
                    context.TransferTarget = null;
                    context.Response.ClearContent();
                    context.Handler = target;
                    await target.ProcessRequestAsync(context);
                }
            }
            catch (Exception ex)
            {
                context.Error = ex;
                logger.LogError(ex, "Unhandled error processing {Path}", nativeContext.Request.Path);

                // Server.ClearError() keeps the handler's own answer.
                if (!context.ErrorHandled)
                {
                    if (context.Response.NativeResponse.HasStarted)
                        throw;

                    context.Response.ClearContent();
                    context.Response.StatusCode = ex is HttpException httpException ? httpException.HttpCode : 500;
                    context.Response.ContentType = "text/plain";
                    context.Response.Write(ex.Message);
                }
            }

            // Sends the buffered body; without it the response would be empty.
            await context.Response.CompleteAsync();
        }
        finally
        {
            context.Response.InnerDispose();
            AhHttpContext.Current = null;
        }
    }
}
