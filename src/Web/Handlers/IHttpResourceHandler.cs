namespace Privobex.Web.Handlers;

/// <summary>
/// Marks a handler that serves static resources, such as files or embedded client resources.
/// </summary>
public interface IHttpResourceHandler
{
}
