namespace Privobex;

/// <summary>
/// Indicates that something should not be shown to the user.
/// </summary>
[Undisclosed]
[AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = false)]
public sealed class UndisclosedAttribute : Attribute
{
    /// <summary>
    /// The attribute marks itself as not shown to the user.
    /// </summary>
    [Undisclosed]
    public UndisclosedAttribute()
    {
    }
}
