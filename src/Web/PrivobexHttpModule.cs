namespace Privobex.Web;

/// <summary>
/// The base of an application's module type, which names the application's assembly (for example
/// to <see cref="Handlers.AhStaticResourceHandler.CreateDefault{TModule}"/>).
/// </summary>
public abstract class PrivobexHttpModule
{
}
