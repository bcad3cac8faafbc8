/*
 * Adds several resources to a host one by one through IncludeClientResource, from either a
 * sequence or a span; the span overload has no null check on the resources since a span cannot be
 * null.
 */
namespace Privobex.Web.ClientResources;

public static class ClientResourceHostExtensions
{
    public static void IncludeClientResources(this IClientResourceHost host, IEnumerable<ClientResource> resources)
    {
        ArgumentNullException.ThrowIfNull(host);
        ArgumentNullException.ThrowIfNull(resources);

        foreach (var resource in resources)
            host.IncludeClientResource(resource);
    }

    public static void IncludeClientResources(this IClientResourceHost host, params ReadOnlySpan<ClientResource> resources)
    {
        ArgumentNullException.ThrowIfNull(host);
        foreach (var resource in resources)
            host.IncludeClientResource(resource);
    }
}
