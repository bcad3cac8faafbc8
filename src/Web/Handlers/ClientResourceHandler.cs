#nullable disable
using System.Reflection;
using Privobex.Web.ClientResources;

namespace Privobex.Web.Handlers;

/// <summary>
/// Serves embedded resource files from the default.js, default.css, app.js, oldapp.js, and app.css client libraries;
/// intended mainly for locally debugging the build without using a CDN.
/// </summary>
[Obsolete("Use AhStaticResourceHandler instead.", true)]
public sealed class ClientResourceHandler : Privobex.Web.Handlers.Handler
{
    private readonly Assembly assembly;
    private readonly string baseResourceUrl;
    /// <summary>
    /// Length of "/base/AssemblyName/"; with base "/resources/" and assembly "App" that is
    /// "/resources/App/", 15 characters cut from each request path.
    /// </summary>
    private readonly int trimLength;
    private readonly bool doNotThrow404;

    /// <summary>
    /// Initializes a new <see cref="ClientResourceHandler"/>.
    /// </summary>
    /// <param name="embeddedIn">The assembly that contains the embedded resource. Must not be <see langword="null"/>.</param>
    /// <param name="doNotThrow404">True to force a 404 response if the resource does not exist. False for an exception.</param>
    /// <exception cref="ArgumentNullException"><paramref name="embeddedIn"/> is null.</exception>
    public ClientResourceHandler(Assembly embeddedIn, bool doNotThrow404)
        : this(embeddedIn, null)
    {
        // Runs after the chained constructor, so this handler always serves from "/" with no
        // prefix trimmed.
        this.doNotThrow404 = doNotThrow404;
    }
    /// <summary>
    /// Initializes a new <see cref="ClientResourceHandler"/>.
    /// </summary>
    /// <param name="embeddedIn">The assembly that contains the embedded resource. Must not be <see langword="null"/>.</param>
    /// <param name="baseResourceUrl">The base url for the resources being served, e.g. "/resources"; 
    /// this prefixes the assembly name in the path used to serve out client resources.</param>
    /// <exception cref="ArgumentNullException"><paramref name="embeddedIn"/> is null.</exception>
    public ClientResourceHandler(Assembly embeddedIn, string baseResourceUrl)
    {
        ArgumentNullException.ThrowIfNull(embeddedIn);

        this.assembly = embeddedIn;

        if (baseResourceUrl != null)
        {
            this.baseResourceUrl = baseResourceUrl;
            this.trimLength = $"/{this.baseResourceUrl.Trim('/')}/{this.assembly.GetName().Name}/".Length;
        }
        else
        {
            this.baseResourceUrl = "/";
            this.trimLength = 0;
        }
    }

    /// <summary>
    /// Gets the handler for the specified request.
    /// </summary>
    /// <param name="args">Handler arguments.</param>
    /// <returns>
    /// A new instance of <see cref="IHttpAsyncHandler"/> that will handle the request,
    /// or <see langword="null" /> if the handler does not handle the request.
    /// </returns>
    public override IHttpAsyncHandler GetHttpHandler(GetHandlerParams args)
    {
        var httpContext = args.Context;

        // Assumes every request path starts with the prefix measured by trimLength; a shorter path
        // throws.
        var name = httpContext.Request.Url.AbsolutePath.Substring(this.trimLength);

        var resource = new ClientResource(this.assembly, name);

        var resourceManager = new ClientResourceManager(this.baseResourceUrl, httpContext.Server.MapPath);
        var entry = resource.GetResourceInfo(resourceManager);
        if (entry == null)
        {
            // Missing source maps never throw, since browsers request them on their own when
            // developer tools are open.
            if (this.doNotThrow404 || name.EndsWith(".js.map", StringComparison.OrdinalIgnoreCase))
                return null;

            throw new HttpException(404, "Resource " + name + " does not exist.");
        }

        return new DelegatingHttpHandler(c => ProcessRequest(c, entry, resource, resourceManager), false, false);
    }

    private static void ProcessRequest(
        AhHttpContext context,
        IClientResourceInfo entry,
        ClientResource resource,
        ClientResourceManager resourceManager)
    {
        // True means a not-modified response was already handled, so no body is written.
        if (context.EnableCaching(entry.LastModified, null))
            return;

        // The compressed bytes are sent only when the client accepts gzip and a compressed copy
        // exists; otherwise the resource writes plain content.
        var compressed = context.Request.GetSupportedCompressionModes().HasFlag(ContentCompression.GZip) && entry.IsCompressed;
        context.Response.WriteCacheHeaders(resource.ResourcePath, entry.LastModified, compressed);
        resource.WriteResource(context.Response.OutputStream, resourceManager, compressed);
    }
}
