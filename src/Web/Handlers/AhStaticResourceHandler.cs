/*
 * Loads each source assembly's embedded ClientResources.ah library once, at construction, and
 * mounts it at a URL prefix. Each request then walks the libraries in the order their sources were
 * given and serves the first resource found under a matching prefix. A matching prefix with no
 * such resource either throws 404 or falls through to later libraries. A null result means no
 * library handled the URL.
 */
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.CompilerServices;
using Privobex.Diagnostics;
using Privobex.Web.ClientResources;

namespace Privobex.Web.Handlers;

/// <summary>
/// A page-free HTTP handler that presents static resources from one or more <see cref="AhClientResourceLibrary"/> instances.
/// </summary>
public sealed class AhStaticResourceHandler : Handler
{
    /// <summary>
    /// Earlier entries win when prefixes overlap, and an empty prefix matches every URL.
    /// </summary>
    private readonly ImmutableArray<AhStaticResourceLibraryPath> libraries;

    /// <summary>
    /// Initializes a new instance of the <see cref="AhStaticResourceHandler"/> class.
    /// </summary>
    /// <param name="sources">Resource sources, which will be searched in order.</param>
    public AhStaticResourceHandler(params AhStaticResourceSource[] sources)
    {
        ArgumentNullException.ThrowIfNull(sources);

        var builder = ImmutableArray.CreateBuilder<AhStaticResourceLibraryPath>(sources.Length);

        foreach (var source in sources)
        {
            // A missing resource throws, but a library that fails to load is logged and skipped,
            // so there can be fewer entries than sources.
            if (!TryFindEmbeddedResource(source.Assembly, out string? resourceName))
                throw new ArgumentException("An embedded resource named ClientResources.ah could not be found in " + source.Assembly.FullName + ".");

            if (TryLoadResourceLibrary(source.Assembly, resourceName, out var library))
            {
                builder.Add(new AhStaticResourceLibraryPath(library, CanonicalizeRootPath(source.RootPath), !source.DoNotThrow404));
            }
        }

        this.libraries = builder.ToImmutable();
    }

    /// <summary>
    /// Creates an instance of <see cref="AhStaticResourceHandler"/> that mounts:
    /// <list type="bullet">
    /// <item>TalroVel ClientResources.ah at the path <c>/resources/TalroVel/</c></item>
    /// <item>ClientResources.ah in the root path of <typeparamref name="TModule"/></item>
    /// </list>
    /// </summary>
    /// <typeparam name="TModule">Module to use as the first resource library.</typeparam>
    public static AhStaticResourceHandler CreateDefault<TModule>()
        where TModule : PrivobexHttpModule
    {
        // The TalroVel library is checked first and throws 404 under its prefix; the module
        // library has an empty prefix and does not throw, so unknown URLs end with null.
        return new AhStaticResourceHandler(
            new AhStaticResourceSource(typeof(ClientResources.TalroVelCR).Assembly, "/resources/TalroVel/", DoNotThrow404: false),
            new AhStaticResourceSource(typeof(TModule).Assembly, DoNotThrow404: true)
        );
    }
    /// <summary>
    /// Sends ProcessRequest or ProcessRequestAsync as a response.
    /// </summary>
    /// <param name="args">Rendering information.</param>
    /// <returns>Handler.</returns>
    public override IHttpAsyncHandler? GetHttpHandler(GetHandlerParams args)
    {
        foreach (var info in this.libraries)
        {
            // The prefix is tested against args.Url, but the relative path is cut from the
            // request's AbsolutePath by prefix length: with prefix "/resources/TalroVel/" (20
            // chars), "/resources/TalroVel/css/site.css" gives "css/site.css".
            if (args.Url.StartsWith(info.Path, StringComparison.OrdinalIgnoreCase))
            {
                var relativePath = args.Context.Request.Url.AbsolutePath.Substring(info.Path.Length).TrimStart('/');

                if (info.Library.TryGetResource(relativePath, out var resource))
                    return new ResourceItemHandler(resource);

                // Missing .js.map files never throw; they fall through to later libraries or to
                // null.
                if (info.Throw404 && !relativePath.EndsWith(".js.map", StringComparison.OrdinalIgnoreCase))
                    throw new HttpException(404, "Resource " + relativePath + " does not exist.");
            }
        }

        return null;
    }

    private static string CanonicalizeRootPath(string? path)
    {
        // A null or empty root becomes "", which matches every URL; adding the slash keeps "/a/"
        // from matching "/ab".
        if (string.IsNullOrEmpty(path))
            return string.Empty;

        if (!path.EndsWith('/'))
            return path + "/";

        return path;
    }
    private static bool TryFindEmbeddedResource(
        Assembly assembly,
        [MaybeNullWhen(false)] out string name)
    {
        // Only the first manifest name ending in ".ClientResources.ah" (case-insensitive) is used.
        name = assembly
            .GetManifestResourceNames()
            .FirstOrDefault(n => n.EndsWith(".ClientResources.ah", StringComparison.OrdinalIgnoreCase));

        return name != null;
    }
    internal static bool TryLoadResourceLibrary(
        Assembly assembly,
        string name,
        [MaybeNullWhen(false)] out AhClientResourceLibrary library)
    {
        try
        {
            // Any constructor exception is logged under "Web" and turned into false instead of
            // propagating.
            library = new AhClientResourceLibrary(assembly, name);
            return true;
        }
        catch (Exception ex)
        {
            Logger.Log(MessageLevel.Error, ex.Message, "Web", ex.ToString(), ex);
            library = null;
            return false;
        }
    }

    /// <summary>
    /// Throw404 holds the inverse of the source's DoNotThrow404.
    /// </summary>
    private sealed record AhStaticResourceLibraryPath(AhClientResourceLibrary Library, string Path, bool Throw404);

    private sealed class ResourceItemHandler : IHttpResourceHandler, IHttpAsyncHandler
    {
        private readonly IAhClientResourceLibraryItem item;

        public ResourceItemHandler(IAhClientResourceLibraryItem item)
        {
            this.item = item;
        }

        public Task ProcessRequestAsync(AhHttpContext context) => this.item.WriteResourceAsync(context);
    }
}
