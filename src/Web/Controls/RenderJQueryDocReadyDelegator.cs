/*
 * Wraps the delegate's output in a script element and a jQuery ready callback, so the handler
 * writes only the callback body. It requests the jQuery client resource and writes nothing when
 * not visible.
 */
using System.ComponentModel;
using System.IO;
using Privobex.Web.ClientResources;

namespace Privobex.Web.Controls;

/// <summary>
/// Provides internal support for lambda expressions to provide page control rendering delegates.
/// </summary>
[EditorBrowsable(EditorBrowsableState.Never)]
public class RenderJQueryDocReadyDelegator : RenderDelegator
{
    public RenderJQueryDocReadyDelegator(Action<TextWriter> renderHandler) : base(renderHandler)
    {
    }

    protected override IEnumerable<ClientResource> GetClientResources()
    {
        return new[] { TalroVelCR.jquery };
    }

    protected override void WriteHtml(SlimHtmlTextWriter writer)
    {
        if (Visible)
        {
            writer.WriteStartTag("script");
            writer.WriteAttribute("type", "text/javascript");


            // Example: a handler that writes init(); produces $(function(){init();}); inside the
            // script tag.
            writer.Write("$(function(){");
            base.WriteHtml(writer);
            writer.Write("});");

            writer.WriteEndTag(); // script
        }
    }
}
