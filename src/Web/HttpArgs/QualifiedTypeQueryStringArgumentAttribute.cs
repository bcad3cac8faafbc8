using Privobex.Extensibility;

namespace Privobex.Web.HttpArgs;

/// <summary>
/// Encodes a System.Type as a query string argument. 
/// 
/// The arguments are encoded in "Type.FullName,Assembly.Name" format. 
/// See <a href="http://msdn.microsoft.com/en-us/library/w3f99sx1.aspx">msdn.microsoft.com/en-us/library/w3f99sx1.aspx</a> for details.
/// </summary>
public sealed class QualifiedTypeQueryStringArgumentAttribute : QueryStringArgumentAttribute
{
    /// <summary>
    /// Initializes a new instance of the <see cref="QualifiedTypeQueryStringArgumentAttribute"/> class. 
    /// </summary>
    public QualifiedTypeQueryStringArgumentAttribute()
    {
    }

    /// <summary>
    /// Convert the string to type.
    /// </summary>
    /// <param name="targetType">Target type.</param>
    /// <param name="value">Value.</param>
    /// <returns>Type.</returns>
    protected override object? ConvertFromString(Type targetType, string? value)
    {
        if (targetType != typeof(Type))
            throw new InvalidOperationException("Can only convert to a System.Type.");

        if (string.IsNullOrEmpty(value))
            return null;

        return PrivobexExtensionsManager.GetPossiblyExtensibleType(value);
    }
    /// <summary>
    /// Convert the type to a string.
    /// </summary>
    /// <param name="value">Value.</param>
    /// <returns>String.</returns>
    protected override string? ConvertToString(object? value)
    {
        if (value == null)
            return null;

        var type = (Type)value;
        return type.FullName + "," + type.Assembly.GetName().Name;
    }
}
