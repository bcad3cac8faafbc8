using System.Reflection;

namespace Privobex.Extensibility;

/// <summary>
/// The name, version and description of an extension assembly.
/// </summary>
public sealed class ExtensionAssemblyInfo
{
    public ExtensionAssemblyInfo(Assembly assembly)
    {
        ArgumentNullException.ThrowIfNull(assembly);
        var name = assembly.GetName();
        this.Name = assembly.GetCustomAttribute<AssemblyTitleAttribute>()?.Title ?? name.Name;
        this.Version = name.Version;
        this.Description = assembly.GetCustomAttribute<AssemblyDescriptionAttribute>()?.Description;
    }

    public string? Name { get; }
    public Version? Version { get; }
    public string? Description { get; }
}
