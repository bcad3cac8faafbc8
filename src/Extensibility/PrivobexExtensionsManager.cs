/*
 * Loads each extension into its own unloadable AssemblyLoadContext. The context hands assemblies
 * named in the manager's RedirectedAssemblies to the default context and resolves all other
 * dependencies from the extension's own folder. ExtensionsManagerConfiguration holds the settings
 * the manager is built from. MinimalExtensionInfo records where an extension's package, unpacked
 * folder and main assembly live. The manager turns the configured redirect names into AssemblyName
 * values once, at construction, and those are what Load checks.
 */
using System.IO.Compression;
using System.Reflection;
using System.Runtime.Loader;

namespace Privobex.Extensibility;

internal sealed class ExtensionLoadContext : AssemblyLoadContext
{
    private readonly PrivobexExtensionsManager extensionsManager;
    private readonly AssemblyDependencyResolver resolver;

    /// <summary>
    /// The manager is kept so that Load can read its RedirectedAssemblies each time it runs.
    /// </summary>
    public ExtensionLoadContext(string assemblyPath, PrivobexExtensionsManager extensionsManager)
        : base(isCollectible: true)
    {
        this.extensionsManager = extensionsManager;
        // The resolver finds managed and native dependencies relative to the extension's main
        // assembly, using its .deps.json when there is one.
        this.resolver = new AssemblyDependencyResolver(assemblyPath);
    }

    public bool Uninclused { get; set; }

    protected override Assembly? Load(AssemblyName assemblyName)
    {
        // The match is by simple name only, so any version the extension asks for gets the host's
        // copy, and the types it shares with the host are the same type objects.
        foreach (var redirectedAssembly in this.extensionsManager.RedirectedAssemblies)
        {
            if (redirectedAssembly.Name == assemblyName.Name)
                return Default.LoadFromAssemblyName(assemblyName);
        }

        var assemblyPath = this.resolver.ResolveAssemblyToPath(assemblyName);
        if (assemblyPath != null)
            return this.LoadFromAssemblyPath(assemblyPath);

        // Returning null lets the runtime fall back to the default context.
        return null;
    }
    protected override IntPtr LoadUnmanagedDll(string unmanagedDllName)
    {
        var libraryPath = this.resolver.ResolveUnmanagedDllToPath(unmanagedDllName);
        if (libraryPath != null)
            return this.LoadUnmanagedDllFromPath(libraryPath);

        // IntPtr.Zero leaves the library to the runtime's default native probing.
        return IntPtr.Zero;
    }
}

public sealed class ExtensionsManagerConfiguration
{
    public required Assembly Core { get; init; }
    public string[]? RedirectedAssemblyNames { get; init; }
    public string? ExtensionsPath { get; init; }
    public string? ExtensionsTempPath { get; init; }
    public string[]? FileExtensions { get; init; }
    public Version? MinimumExtensionVersion { get; init; }
    public Type[]? ExtensibleTypes { get; init; }
    public string? BuiltInExtensionsPath { get; init; }
    public Func<ExtensionComponent, bool>? ComponentFilter { get; init; }
    public bool AutoReloadExtensions { get; init; }
}

internal sealed class MinimalExtensionInfo(string name, ExtensionVersion version, string extensionFilePath, string unpackedPath, string assemblyPath)
{
    public string Name => name;
    public ExtensionVersion Version => version;
    public string ExtensionFilePath => extensionFilePath;
    public string UnpackedPath => unpackedPath;
    public string AssemblyPath => assemblyPath;
}

/// <summary>
/// Manages the extensions of a product, as its configuration describes them.
/// </summary>
public sealed class PrivobexExtensionsManager
{
    public PrivobexExtensionsManager(ExtensionsManagerConfiguration configuration)
    {
        this.Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        // With no names configured, the list is empty and nothing is redirected.
        this.RedirectedAssemblies = [.. (configuration.RedirectedAssemblyNames ?? []).Select(n => new AssemblyName(n))];
    }

    public ExtensionsManagerConfiguration Configuration { get; }

    /// <summary>
    /// Gets the assemblies that extensions share with the host instead of loading their own copies.
    /// </summary>
    public IReadOnlyList<AssemblyName> RedirectedAssemblies { get; }

    /// <summary>
    /// Finds a type by its assembly-qualified or full name in the host or in any loaded extension
    /// assembly; null when there is none.
    /// </summary>
    public static Type? GetPossiblyExtensibleType(string typeName)
    {
        ArgumentException.ThrowIfNullOrEmpty(typeName);
        // This covers assembly-qualified names and types in the calling assembly or the core
        // library.
        if (Type.GetType(typeName, throwOnError: false) is { } type)
            return type;

        var fullName = typeName.Split(',')[0].Trim();
        return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName, throwOnError: false)).FirstOrDefault(t => t is not null);
    }
}
