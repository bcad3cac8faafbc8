/*
 * Generic host contract in which ProcessData turns a TDataIn object into a TDataOut object, both
 * reference types creatable with new(). The other members give the host's URLs, refresh timing,
 * modal settings, HTTP context and main content control.
 */
using System.Web;
using Privobex.Web.Controls;
using Privobex.Web.PageFree;

namespace Privobex.Web.DP
{
    internal interface IDpContextHost<TDataIn, TDataOut>
        where TDataIn: class, new()
        where TDataOut: class, new()
    {
        string PostUrl { get; }
        string RedirectUrl { get; }
        int? RefreshInterval { get; }
        CloseModalOptions CloseModalOptions { get; }

        TDataOut ProcessData(TDataIn data);
        AhHttpContext Context { get; }

        DpContextInvocation GetDpContextInvocation();

        ISimpleControl CreateMainContentControl();
    }
}
