namespace Privobex.Web.HttpArgs;

/// <summary>
/// Encodes a bool or Nullable of bool as a query string argument.
/// </summary>
public sealed class YNQueryStringArgumentAttribute : QueryStringArgumentAttribute
{
    /// <summary>
    /// Initializes a new instance of the <see cref="YNQueryStringArgumentAttribute"/> class.
    /// </summary>
    public YNQueryStringArgumentAttribute()
    {
    }

    /// <summary>
    /// Converts 'y' or 'n' to true or false.
    /// </summary>
    /// <param name="targetType">Target type.</param>
    /// <param name="value">Value.</param>
    protected override object? ConvertFromString(Type targetType, string? value)
    {
        if (targetType != typeof(bool) && targetType != typeof(bool?))
            throw new ArgumentException("Can only convert to System.Boolean.");

        if (string.Equals(value, "y", StringComparison.OrdinalIgnoreCase))
            return true;
        else if (string.Equals(value, "n", StringComparison.OrdinalIgnoreCase))
            return false;

        throw new ArgumentException("Must be either y or n.");
    }
    /// <summary>
    /// Converts true or false to 'y' or 'n'.
    /// </summary>
    /// <param name="value">Value.</param>
    protected override string? ConvertToString(object? value)
    {
        if (value == null) return null;
        if (value is bool b) return b ? "y" : "n";
        if (value is bool?) return ((bool?)value).Value ? "y" : "n";

        throw new ArgumentException("Can only convert from System.Boolean.");
    }
}
