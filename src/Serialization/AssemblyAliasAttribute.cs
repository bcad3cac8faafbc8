namespace Privobex.Serialization;

/// <summary>
/// Gives the assembly an <see cref="Alias"/> that it is known by when being serialized by <see cref="PrivobexSerializationBinder"/>
/// </summary>
[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
public sealed class AssemblyAliasAttribute : Attribute
{
    /// <summary>
    /// The alias is stored unvalidated; a null alias is accepted here.
    /// </summary>
    public AssemblyAliasAttribute(string alias)
    {
        this.Alias = alias;
    }

    public string Alias { get; }
}
