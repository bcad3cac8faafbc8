namespace Privobex.Web.PageFree;

/// <summary>
/// Indicates that the PageFree handler class or method does not require Privobex authentication.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
public sealed class AuthenticationNotRequiredAttribute : Attribute
{
    /// <summary>
    /// Inherited is true, so subclasses of a marked handler are exempt as well.
    /// </summary>
    public AuthenticationNotRequiredAttribute()
    {
    }
}
