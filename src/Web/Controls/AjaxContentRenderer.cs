/*
 * Renders a div that, on a full page render, shows only LoadingContent and emits a script asking
 * AhWeb.PartialRender to fetch the real content. On a partial render it writes its actual children
 * instead. Base initialization and pre-render steps run only during partial renders, so child work
 * happens in the follow-up request. RefreshInterval is kept in a data attribute that the client
 * script rereads each cycle.
 */
using System.Threading.Tasks;
using Privobex.Web.ClientResources;

namespace Privobex.Web.Controls;

/// <summary>
/// Dynamically loads the inner content of the control via a partial render
/// </summary>
public sealed class AjaxContentRenderer : Element
{
    public AjaxContentRenderer()
        : base("div")
    {
        IsIdRequired = true;
    }

    public AjaxContentRenderer(object content)
        : base("div", content)
    {
        IsIdRequired = true;
    }

    public AjaxContentRenderer(params object[] content)
        : base("div", content)
    {
        IsIdRequired = true;
    }

    public int RefreshInterval
    {
        get => AH.ParseInt(this.Attributes["data-ahrefresh-interval"]) ?? 0;
        // Values of zero or less store null, and the getter falls back to 0 when the parsed value
        // is null.
        set => this.Attributes["data-ahrefresh-interval"] = value > 0 ? value.ToString() : null;
    }

    protected internal override Task InitializeAsync()
    {
        // On a full render the children's output is replaced by LoadingContent, so their base
        // initialization is skipped.
        if (this.Page.IsPartialRender())
            return base.InitializeAsync();
        else
            return Task.CompletedTask;
    }

    protected internal override Task BeforeWriteHtmlAsync()
    {
        if (this.Page.IsPartialRender())
            return base.BeforeWriteHtmlAsync();
        else
            return Task.CompletedTask;
    }

    public ISimpleControl LoadingContent { get; set; } = new InfoBlock("Loading...") { BlockType = InfoBlockType.Executing, Solid = false };

    protected override void WriteHtml(SlimHtmlTextWriter writer)
    {
        if (!this.Visible)
            return;

        base.WriteHtml(writer);

        // A missing page counts as a partial render here, so no script is written.
        if (this.Page?.IsPartialRender() ?? true)
            return;

        writer.Write("<script type=\"text/javascript\">$(function(){");
        writer.Write("AhWeb.PartialRender('" + this.ID + "');");
        if (this.RefreshInterval > 0)
        {
            // Each cycle, refresh rereads the element's attributes. If data-ahredirect is set, the
            // browser navigates there. Otherwise it re-renders after the interval in milliseconds
            // and repeats. A missing or non-positive interval parses to NaN or a value not above
            // 0, which stops the loop.
            writer.Write("function refresh() {");
                writer.Write("var el = document.getElementById('" + this.ID + "');");
                writer.Write("var redirect = el.getAttribute('data-ahredirect');");
                writer.Write("var interval = parseInt(el.getAttribute('data-ahrefresh-interval'));");
                writer.Write("if (redirect) window.location = redirect;");
                writer.Write("else if (interval > 0) setTimeout(function(){ AhWeb.PartialRender(el); refresh(); }, interval);");
            writer.Write("} ");
            writer.Write("refresh();");
        }
        writer.Write("});</script>");
    }

    protected override void WriteInnerHtml(SlimHtmlTextWriter writer)
    {
        // As in WriteHtml, a missing page counts as partial, so the real children are written.
        if (this.Page?.IsPartialRender() ?? true)
            base.WriteInnerHtml(writer);
        else
            this.LoadingContent?.WriteHtml(writer);
    }
}
