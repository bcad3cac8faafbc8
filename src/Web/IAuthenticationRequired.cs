namespace Privobex.Web;

/// <summary>
/// Declares whether a handler requires an authenticated user.
/// </summary>
public interface IAuthenticationRequired
{
    bool AuthenticationRequired { get; }
}
