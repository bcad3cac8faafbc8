using Privobex.Web.ClientResources;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;

namespace Privobex.Web.Controls.ButtonLinks;

public sealed class ActionButtonLink : ButtonLink, IActionPoster
{
    /// <summary>
    /// With no ActionHandler set, this link renders nothing.
    /// </summary>
    public ActionButtonLink()
    {
    }

    public ActionButtonLink(ActionHandlerDirective actionHandler, string text)
        : this()
    {
        this.ActionHandler = actionHandler;
        this.InnerText = text;
    }
    public ActionButtonLink(ActionHandlerDirective actionHandler, object text)
        : this()
    {
        this.ActionHandler = actionHandler;
        AhControls.Add(this.Controls, text);
    }

    /// <summary>
    /// Gets or sets whether this portlet refreshes the current url upon close (OK or Cancel).
    /// </summary>
    public bool RefreshOnClose { get; set; }
    /// <summary>
    /// Gets or sets the URL to redirect to after closing this modal.
    /// </summary>
    public string RedirectToOnClose { get; set; }
    /// <summary>
    /// Gets or sets which elements on the parent page to update when this portlet is closed (OK or Cancel).
    /// </summary>
    public PartialRenderDirective UpdateOnClose { get; set; }
    /// <summary>
    /// Gets or sets the action handler directive.
    /// </summary>
    public ActionHandlerDirective ActionHandler { get; set; }
    /// <summary>
    /// Gets or sets a confirmation prompt
    /// </summary>
    public string ConfirmationMessage { get; set; }

    protected override IEnumerable<ClientResource> GetClientResources()
    {
        // Registers the client script that the generated onclick handler relies on.
        yield return TalroVelWebCR.inedojq_actionhyperlink;
    }
    protected override void WriteHtml(SlimHtmlTextWriter writer)
    {
        // Without an action handler there is no URL to post to, so nothing is written.
        if (this.ActionHandler == null)
            return;

        this.Classes.Add("show-when-busy");

        // Setting Href to "#" means the click runs the onclick script instead of navigating. The
        // action URL is carried in data-url.
        this.Href = "#";
        this.Attributes["onclick"] = this.BuildActionPostAttribute();
        this.Attributes["data-url"] = this.ActionHandler.ActionUrl;

        base.WriteHtml(writer);
    }
}
