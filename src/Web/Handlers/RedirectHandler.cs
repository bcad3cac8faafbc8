/*
 * Redirects every request to a fixed URL, either permanently or temporarily, and can append the
 * incoming query string; it needs no license.
 */
using System;
using Privobex.Licensing;

#nullable enable

namespace Privobex.Web.Handlers;

[LicenseNotRequired]
public sealed class RedirectHandler : Handler, IHttpHandler, IHttpAsyncHandler
{
    private readonly string url;
    private readonly bool permanent;
    private readonly bool copyQuery;

    public RedirectHandler(string url)
    {
        ArgumentNullException.ThrowIfNull(url, nameof(url));

        this.url = url;
    }
    public RedirectHandler(string url, bool permanent)
        : this(url) 
    {
        this.permanent = permanent;
    }
    public RedirectHandler(string url, bool permanent, bool copyQueryString)
        : this(url, permanent)
    {
        this.copyQuery = copyQueryString;
    }

    /// <summary>
    /// The handler is stateless per request, so the same instance serves every request.
    /// </summary>
    public override IHttpAsyncHandler GetHttpHandler(GetHandlerParams args)
    {
        return this;
    }

    void IHttpHandler.ProcessRequest(AhHttpContext context)
    {
        string query = context.Request.Url.Query;
        // Query includes its leading "?", so url "/new" with query "?a=1" becomes "/new?a=1".
        string location = copyQuery && !string.IsNullOrEmpty(query) ? this.url + query : this.url;
        if(this.permanent)
            context.Response.RedirectPermanent(location);
        else 
            context.Response.Redirect(location);
    }
}
