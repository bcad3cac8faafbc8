using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using System.Security.Principal;
using Microsoft.Extensions.Logging;
using Privobex.Web.Handlers;
using Privobex.Web.Security;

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
            IHttpAsyncHandler? handler = null;
            try
            {
                // A handler may refuse a request (for example with a 400) while it is being found.
                handler = handlerFactory.GetHandler(context, context.Request.HttpMethod, nativeContext.Request.Path.Value ?? "/", context.Request.PhysicalPath);
                if (handler is not null)
                {
                    Authenticate(context);
                    context.Items[AntiCsrfContext.TokenName] = new AntiCsrfToken(context.User?.Identity?.Name ?? string.Empty, DateTimeOffset.UtcNow);
                    // The System.Web shim's view of the same request, for handlers written against it.
                    System.Web.PrivobexHttpContext.Current = new System.Web.HttpContext(nativeContext) { User = context.User };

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

            if (handler is null && context.Error is null)
            {
                context.Response.HandedOn = true;
                await next(nativeContext);
                return;
            }

            // Sends the buffered body; without it the response would be empty.
            await context.Response.CompleteAsync();
        }
        finally
        {
            context.Response.InnerDispose();
            AhHttpContext.Current = null;
            System.Web.PrivobexHttpContext.Current = null;
        }
    }

    /// <summary>
    /// Signs the request's user in from the forms cookie while its ticket has not expired, and
    /// renews the cookie when the ticket is old; a cookie that can't be read is ignored.
    /// </summary>
    private static void Authenticate(AhHttpContext context)
    {
        var cookie = context.Request.Cookies[AhAuthentication.FormsCookieName]?.Value;
        if (string.IsNullOrEmpty(cookie))
            return;

        AhAuthenticationTicket? ticket;
        try
        {
            ticket = AhAuthentication.Decrypt(cookie);
        }
        catch
        {
            return;
        }

        if (ticket is null || ticket.Expired)
            return;

        context.User = new GenericPrincipal(new GenericIdentity(ticket.Name, "Forms"), []);
        if (!ReferenceEquals(AhAuthentication.RenewTicketIfOld(ticket), ticket))
            AhAuthentication.SetAuthCookie(ticket.Name, ticket.IsPersistent);
    }
}
