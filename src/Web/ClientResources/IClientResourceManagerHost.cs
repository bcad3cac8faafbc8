/*
 * Exposes the targeted client resource version and accepts client resources to include.
 */
using Privobex.Web;

namespace Privobex.Web.ClientResources
{
    public interface IClientResourceManagerHost
    {
        ResourceVersion TargetClientResourceVersion { get; }
        void IncludeClientResource(IClientResource script);
    }
}
