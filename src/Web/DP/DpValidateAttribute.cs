namespace Privobex.Web.DP;

/// <summary>
/// Validates a view model property on the server with an <see cref="IDpServerValidator"/>, which
/// the client asks for through a "validate" post.
/// </summary>
[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
public sealed class DpValidateAttribute : Attribute
{
    public Type ServerValidatorType { get; set; }

    internal void ApplyToJsonValidator(Dictionary<string, object> validator)
    {
        if (this.ServerValidatorType != null)
            validator["ServerValidate"] = true;
    }
}
