/*
 * Synchronous counterpart of the async simple handler: it clears the response, applies the content
 * type and encoding, runs the derived ProcessRequest, and sends any exception to ProcessError
 * rather than rethrowing it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Privobex.Licensing;

#nullable enable

namespace Privobex.Web.Handlers;

public abstract class SimpleHandler : Handler, IHttpHandler, IHttpAsyncHandler, ILicenseable, IAuthenticationRequired
{
    /// <summary>
    /// Headers are set inside the try, so a failing property override also reaches ProcessError.
    /// </summary>
    void IHttpHandler.ProcessRequest(AhHttpContext context)
    {
        context.Response.Clear();
        try
        {
            context.Response.ContentType = this.ResponseContentType;
            context.Response.ContentEncoding = this.ResponseContentEncoding;
            this.ProcessRequest(context);
        }
        catch (Exception ex)
        {
            this.ProcessError(context, ex);
        }
    }

    protected virtual string ResponseContentType => "text/plain";

    protected virtual Encoding ResponseContentEncoding => TalroVel.UTF8Encoding;

    public virtual bool LicenseRequired => true;

    public virtual bool AuthenticationRequired => true;

    protected SimpleHandler()
    {
    }

    public sealed override IHttpAsyncHandler GetHttpHandler(GetHandlerParams args)
    {
        return this;
    }

    protected abstract void ProcessRequest(AhHttpContext context);

    /// <summary>
    /// With unbuffered output the error is neither written nor rethrown.
    /// </summary>
    protected virtual void ProcessError(AhHttpContext context, Exception ex)
    {
        if (context.Response.BufferOutput)
        {
            context.Response.ClearHeaders();
            context.Response.ClearContent();
            context.Response.ContentType = "text/plain";
            context.Response.StatusCode = 500;
            context.Response.Write("ERROR: " + ex.Message);
        }
    }
}
