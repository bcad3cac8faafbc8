/*
 * Describes one client-side file by a path and an optional owning assembly, and can open its bytes
 * or build its versioned URL. Open looks on disk first, plain and then as a .gz copy, and only
 * then in the assembly's embedded resource library. The owning assembly may be given directly or
 * by name, in which case it is loaded lazily on first use. Equality and hashing use only the
 * case-insensitive ResourcePath, so two resources with the same path from different assemblies
 * count as one.
 */
using System.Collections.Immutable;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Reflection;

namespace Privobex.Web.ClientResources;

public class ClientResource : IEquatable<ClientResource>
{
    private Assembly? embeddedIn;
    private string? version;

    public ClientResource(string embeddedIn, string relativePath)
        : this(embeddedIn, relativePath, null)
    {
    }

    public ClientResource(Assembly embeddedIn, string relativePath)
        : this(embeddedIn, relativePath, null)
    {
    }

    /// <summary>
    /// A null or empty name leaves EmbeddedInAssemblyName null, so the resource is treated as not
    /// embedded.
    /// </summary>
    protected ClientResource(string embeddedIn, string relativePath, ReadOnlySpan<ClientResource> dependencies)
    {
        this.ResourcePath = relativePath;
        this.Dependencies = [.. dependencies];
        if (!string.IsNullOrEmpty(embeddedIn))
            this.EmbeddedInAssemblyName = string.Intern(embeddedIn);
    }

    protected ClientResource(Assembly embeddedIn, string relativePath, ReadOnlySpan<ClientResource> dependencies)
    {
        this.ResourcePath = relativePath;
        this.Dependencies = [.. dependencies];
        this.embeddedIn = embeddedIn;
        if (embeddedIn != null)
            this.EmbeddedInAssemblyName = string.Intern(embeddedIn.GetName().Name!);
    }

    public Assembly? EmbeddedIn
    {
        get
        {
            // A failed load leaves the field null, so the load is tried again on each access.
            if (this.embeddedIn == null && !string.IsNullOrEmpty(this.EmbeddedInAssemblyName))
                this.embeddedIn = this.GetAssembly();

            return this.embeddedIn;
        }
    }

    public string? EmbeddedInAssemblyName { get; }
    public string ResourcePath { get; }
    public ImmutableArray<ClientResource> Dependencies { get; }
    /// <summary>
    /// Computed once and cached: the owning assembly's file version, or an empty string when that
    /// is unavailable; resources without an assembly name use the application version instead.
    /// </summary>
    public string ResourceVersion =>
        this.version ??= !string.IsNullOrEmpty(this.EmbeddedInAssemblyName)
            ? this.GetFileVersion() ?? string.Empty
            : TalroVel.ApplicationVersion?.ToString() ?? string.Empty;

    public Stream Open(ClientResourceManager resourceManager)
    {
        var diskPath = this.GetDiskMappedPath(resourceManager);
        if (FileExists(diskPath, out var filePath, out var compress))
        {
            var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            return compress ? new GZipStream(stream, CompressionMode.Decompress, false) : stream;
        }

        if (this.EmbeddedIn is null)
            throw new FileNotFoundException($"Client Resource {this.ResourcePath} is not embedded in an assembly and does not exist on disk at {diskPath}.");

        // Library paths carry no leading slash, so '/js/app.js' is looked up as 'js/app.js'.
        if (!AhClientResourceLibrary.TryGetResource(this.EmbeddedIn, this.ResourcePath.TrimStart('/'), out var resource))
            throw new FileNotFoundException($"Client Resource {this.ResourcePath} was not found in assembly {this.EmbeddedIn.GetName().Name} and does not exist on disk at {diskPath}.");

        return resource.Open();
    }

    public bool Equals([NotNullWhen(true)] ClientResource? other)
    {
        if (ReferenceEquals(this, other)) return true;
        if (other is null) return false;
        return string.Equals(this.ResourcePath, other.ResourcePath, StringComparison.OrdinalIgnoreCase);
    }

    public override bool Equals([NotNullWhen(true)] object? obj)
    {
        return this.Equals(obj as ClientResource);
    }

    public override int GetHashCode()
    {
        return StringComparer.OrdinalIgnoreCase.GetHashCode(this.ResourcePath ?? string.Empty);
    }

    protected string ResolveUrl(ClientResourceManager resourceManager)
    {
        // With BaseResourcePath '/res/', assembly Foo and path 'js/app.js' this yields
        // '/res/Foo/js/app.js', then '?' and the version are appended; a path starting with '/' is
        // used as it stands.
        var path = this.ResourcePath.StartsWith('/')
            ? this.ResourcePath
            : this.EmbeddedIn is null
                ? resourceManager.BaseResourcePath + this.ResourcePath
                : resourceManager.BaseResourcePath + this.EmbeddedIn.GetName().Name + "/" + this.ResourcePath;

        return this.ResourceVersion is null
            ? path
            : path + "?" + this.ResourceVersion;
    }

    /// <summary>
    /// Does nothing here; derived types override it to emit their markup, which
    /// ClientResourceManager calls after the resource's dependencies.
    /// </summary>
    protected internal virtual void WriteHtml(SlimHtmlTextWriter writer, ClientResourceManager resourceManager)
    {
    }

    private string GetFullResourcePath(ClientResourceManager resourceManager)
    {
        var path = this.ResourcePath.StartsWith('/')
            ? this.ResourcePath
            : this.EmbeddedIn is null
                ? resourceManager.BaseResourcePath + this.ResourcePath
                : resourceManager.BaseResourcePath + this.EmbeddedIn.GetName().Name + "/" + this.ResourcePath;
        return path;
    }

    private string GetDiskMappedPath(ClientResourceManager resourceManager) => resourceManager.MapPath(this.GetFullResourcePath(resourceManager));

    /// <summary>
    /// For 'app.js' missing on disk but 'app.js.gz' present, reports the .gz path with compressed
    /// true, which Open wraps in a GZipStream; with neither present it returns false and a null
    /// path.
    /// </summary>
    private static bool FileExists(string requestedDiskPath, [MaybeNullWhen(false)] out string actualDiskPath, out bool compressed)
    {
        compressed = false;
        actualDiskPath = requestedDiskPath;
        if (!File.Exists(requestedDiskPath))
        {
            actualDiskPath = actualDiskPath + ".gz";
            if (File.Exists(actualDiskPath))
                compressed = true;
            else
                actualDiskPath = null;
        }

        return actualDiskPath != null;
    }

    private Assembly? GetAssembly()
    {
        if (!string.IsNullOrEmpty(this.EmbeddedInAssemblyName))
        {
            try
            {
                // Any load failure is swallowed and yields null, which Open reports as not
                // embedded.
                return Assembly.Load(this.EmbeddedInAssemblyName);
            }
            catch
            {
            }
        }

        return null;
    }

    private string? GetFileVersion()
    {
        if (this.EmbeddedIn is not null)
        {
            try
            {
                // Any error is swallowed and yields null, which ResourceVersion turns into an
                // empty string.
                return FileVersionInfo.GetVersionInfo(this.EmbeddedIn.Location)?.FileVersion;
            }
            catch
            {
            }
        }

        return null;
    }
}
