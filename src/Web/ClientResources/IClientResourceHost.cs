namespace Privobex.Web.ClientResources;

/// <summary>
/// Collects the client resources (scripts and style sheets) that a page needs.
/// </summary>
public interface IClientResourceHost
{
    void IncludeClientResource(ClientResource resource);
}
