using System.ComponentModel;
using System.IO;

namespace Privobex.Web.Controls;

/// <summary>
/// Provides internal support for lambda expressions to provide page control rendering delegates.
/// </summary>
[EditorBrowsable(EditorBrowsableState.Never)]
public class RenderClientScriptDelegator : RenderDelegator
{
    /// <summary>
    /// The TextWriter delegate is passed to a base that expects a SlimHtmlTextWriter.
    /// </summary>
    public RenderClientScriptDelegator(Action<TextWriter> renderHandler) : base(renderHandler)
    {
    }

    protected override void WriteHtml(SlimHtmlTextWriter writer)
    {
        // Hidden delegators emit no script tag at all, not even an empty one.
        if (Visible)
        {
            writer.WriteStartTag("script");
            writer.WriteAttribute("type", "text/javascript");

            base.WriteHtml(writer);

            writer.WriteEndTag(); // script
        }
    }
}
