using Privobex.Web.ClientResources;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;

namespace Privobex.Web.Controls.ButtonLinks;

/// <summary>
/// Renders a button styled hyperlink that opens a modal upon click.
/// </summary>
public class OpenModalButtonLink : ButtonLink, IModalOpener
{
    /// <summary>
    /// Gets or sets the modal width (in pixels).
    /// </summary>
    public int ModalWidth { get; set; } = 640;
    /// <summary>
    /// Gets or sets the modal height (in pixels).
    /// </summary>
    public int ModalHeight { get; set; } = 480;
    /// <summary>
    /// Gets or sets whether the modal dialog is resizeable.
    /// </summary>
    public bool Resizable { get; set; } = true;

    public OpenModalButtonLink()
    {
    }
    public OpenModalButtonLink(string href, string text) : base(href, text)
    {
    }
    public OpenModalButtonLink(string href, object text) : base(href, text)
    {
    }

    /// <summary>
    /// Gets or sets whether this modal refreshes the current url upon close (OK or Cancel).
    /// </summary>
    public bool RefreshOnClose { get; set; }
    /// <summary>
    /// Gets or sets the URL to redirect to after closing this modal.
    /// </summary>
    public string RedirectToOnClose { get; set; }
    /// <summary>
    /// Gets or sets which elements on the parent page to update when this modal is closed (OK or Cancel).
    /// </summary>
    public PartialRenderDirective UpdateOnClose { get; set; }

    protected override IEnumerable<ClientResource> GetClientResources()
    {
        // Registers the framed dialog script that the onclick handler uses.
        yield return TalroVelWebCR.inedojq_frameddialog;
    }

    protected override void WriteHtml(SlimHtmlTextWriter writer)
    {
        // The onclick value is rebuilt on every render, so property changes made before rendering
        // take effect.
        this.Attributes["onclick"] = this.BuildOnClickAttribute();
        base.WriteHtml(writer);
    }
}
