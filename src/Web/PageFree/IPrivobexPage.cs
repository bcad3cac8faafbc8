/*
 * Page contract joining IHttpHandler and IClientResourceHost. Implementers also supply their
 * request context, settable modal close options, a help URL, navigation and notification bar
 * controls, and a resource manager.
 */
using System.Diagnostics.CodeAnalysis;
using System.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;

namespace Privobex.Web.PageFree
{
    public interface IPrivobexPage : IHttpHandler, IClientResourceHost
    {
        AhHttpContext Context { get; }
        CloseModalOptions CloseModalOptions { get; set; }

        string GetHelpUrl();
        ISimpleControl GetNavigationBar();
        ISimpleControl GetNotificationBar();
        ClientResourceManager ClientResourceManager { get; }
    }
}
