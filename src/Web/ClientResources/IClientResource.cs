using System.Collections.Generic;
using System.Web;
using System.Web.UI;

namespace Privobex.Web.ClientResources
{
    /// <summary>
    /// Resource creation callback
    /// </summary>
    public delegate ScriptFileResource CreateClientResource();

    /// <summary>
    /// Represents a client-side resource, such as a Javascript file or CSS file
    /// </summary>
    public interface IClientResource
    {
        /// <summary>
        /// The key identifies the resource, so a resource included more than once can be recognised
        /// by it.
        /// </summary>
        string GetKey(IClientResourceManager resourceManager);
        IEnumerable<ResourceVersion> GetCompatibleVersions(IClientResourceManager resourceManager);
        /// <summary>
        /// Dependencies are expected to be rendered before this resource.
        /// </summary>
        IEnumerable<IClientResource> GetDependencies(IClientResourceManager resourceManager);
        void Render(HtmlTextWriter writer, IClientResourceManager resourceManager);
    }
}
