namespace Privobex.Extensibility;

/// <summary>
/// A component that an extension provides, known by the name of its type.
/// </summary>
public sealed class ExtensionComponent(string componentTypeName)
{
    public string ComponentTypeName { get; } = componentTypeName ?? throw new ArgumentNullException(nameof(componentTypeName));
}
