/*
 * Base for async handlers whose output is a single response body. It clears the response, applies
 * the overridable content type and encoding, and runs the derived ProcessRequestAsync. Any
 * exception goes to ProcessErrorAsync instead of propagating.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Threading.Tasks;
using Privobex.Licensing;

#nullable enable

namespace Privobex.Web.Handlers;

public abstract class SimpleAsyncHandler : Handler, ILicenseable, IAuthenticationRequired, IHttpAsyncHandler
{
    protected virtual string ResponseContentType => "text/plain";

    protected virtual Encoding ResponseContentEncoding => TalroVel.UTF8Encoding;

    /// <summary>
    /// Content type and encoding are set before the derived code runs, so it can still override
    /// them.
    /// </summary>
    async Task IHttpAsyncHandler.ProcessRequestAsync(AhHttpContext context)
    {
        context.Response.Clear();
        try
        {
            context.Response.ContentType = this.ResponseContentType;
            context.Response.ContentEncoding = this.ResponseContentEncoding;
            await this.ProcessRequestAsync(context);
        }
        catch (Exception ex)
        {
            await this.ProcessErrorAsync(context, ex);
        }
    }

    public virtual bool LicenseRequired => true;

    public virtual bool AuthenticationRequired => true;

    protected SimpleAsyncHandler()
    {
    }

    public sealed override IHttpAsyncHandler GetHttpHandler(GetHandlerParams args) => this;

    protected abstract Task ProcessRequestAsync(AhHttpContext context);

    /// <summary>
    /// Writes a plain-text 500 with the exception message only when output is buffered; otherwise
    /// nothing is written and the exception is swallowed.
    /// </summary>
    protected virtual Task ProcessErrorAsync(AhHttpContext context, Exception ex)
    {
        if (context.Response.BufferOutput)
        {
            context.Response.ClearHeaders();
            context.Response.ClearContent();
            context.Response.ContentType = "text/plain";
            context.Response.StatusCode = 500;
            context.Response.Write("ERROR: " + ex.Message);
        }

        return Task.CompletedTask;
    }
}
