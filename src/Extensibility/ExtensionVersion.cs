namespace Privobex.Extensibility;

/// <summary>
/// The version of an extension package.
/// </summary>
public sealed record ExtensionVersion(Version Version);
