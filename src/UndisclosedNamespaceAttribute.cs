namespace Privobex;

/// <summary>
/// Indicates that the namespaces shouldn't be shown to the user.
/// </summary>
[Undisclosed]
[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true, Inherited = false)]
public sealed class UndisclosedNamespaceAttribute : Attribute
{
    /// <summary>
    /// Applied once per namespace at assembly level, since AllowMultiple is true.
    /// </summary>
    public UndisclosedNamespaceAttribute(string namespaceName) => this.Namespace = namespaceName;

    public string Namespace { get; }
}
