namespace Privobex.Web.Handlers;

/// <summary>
/// Attribute indicating that a method should be accessible through AJAX and use the JSON response format.
/// </summary>
[AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
public sealed class AjaxMethodAttribute : Attribute
{
    /// <summary>
    /// Defaults to true; only the bool constructor can turn validation off.
    /// </summary>
    public bool ValidateAntiCsrfToken { get; } = true;

    public AjaxMethodAttribute()
    {
    }

    public AjaxMethodAttribute(bool validateAntiCsrfToken)
    {
        this.ValidateAntiCsrfToken = validateAntiCsrfToken;
    }
}
