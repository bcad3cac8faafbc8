using System.ComponentModel;
using Privobex.Web.ClientResources;

#nullable enable

namespace Privobex.Web.Controls;

/// <summary>
/// Provides internal support for lambda expressions to provide page control rendering delegates.
/// </summary>
[Undisclosed]
[EditorBrowsable(EditorBrowsableState.Never)]
public class RenderDelegator : SimplePageControl, ISimpleControl
{
    private readonly Action<SlimHtmlTextWriter> renderDelegate;

    public RenderDelegator(Action<SlimHtmlTextWriter> renderHandler)
    {
        // Null delegates are rejected up front so rendering never calls a null delegate.
        this.renderDelegate = renderHandler ?? throw new ArgumentNullException("renderHandler");
    }

    protected override void WriteHtml(SlimHtmlTextWriter writer)
    {
        // Hidden delegators write nothing at all.
        if (this.Visible)
            this.renderDelegate(writer);
    }
}
