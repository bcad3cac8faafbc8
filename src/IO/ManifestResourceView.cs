using System.Reflection;

namespace Privobex.IO;

/// <summary>
/// The content of a resource embedded in an assembly, as memory.
/// </summary>
public sealed class ManifestResourceView(ReadOnlyMemory<byte> memory)
{
    public ReadOnlyMemory<byte> Memory { get; } = memory;
}

public static class ManifestResourceViewExtensions
{
    /// <exception cref="FileNotFoundException">The assembly has no resource of that name.</exception>
    public static ManifestResourceView GetManifestResourceView(this Assembly assembly, string name)
    {
        ArgumentNullException.ThrowIfNull(assembly);
        using var stream = assembly.GetManifestResourceStream(name)
            ?? throw new FileNotFoundException($"Resource {name} is not embedded in {assembly.GetName().Name}.");
        var content = new byte[stream.Length];
        stream.ReadExactly(content);
        return new ManifestResourceView(content);
    }
}
