/*
 * Renders an anchor whose click handler, built by BuildOnClickAttribute, opens a modal. It
 * requests the framed dialog client resource and adds the handler to the onclick attribute at
 * render time.
 */
using Privobex.Web.ClientResources;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls;

public class ModalHyperLink : A, IModalOpener
{
    public ModalHyperLink() { }
    public ModalHyperLink(object content) : base(content) { }
    public ModalHyperLink(params object[] content) : base(content) { }
    public ModalHyperLink(string href, string text) : base(href, text) { }
    public ModalHyperLink(string href, string text, object content) : base(href, text, content) { }
    public ModalHyperLink(string href, string text, params object[] content) : base(href, text, content) { }
    public ModalHyperLink(string href, params object[] content) : base(content)
    {
        this.Href = href;
    }

    /// <summary>
    /// Modal defaults are 640 by 480 and resizable, with no refresh, redirect or partial update on
    /// close.
    /// </summary>
    public int ModalWidth { get; set; } = 640;
    public int ModalHeight { get; set; } = 480;
    public bool Resizable { get; set; } = true;
    public bool RefreshOnClose { get; set; }
    public string RedirectToOnClose { get; set; }
    public PartialRenderDirective UpdateOnClose { get; set; }

    protected override IEnumerable<ClientResource> GetClientResources()
    {
        return new[] { TalroVelWebCR.inedojq_frameddialog };
    }

    protected override void WriteHtml(SlimHtmlTextWriter writer)
    {
        // Appends to any existing onclick rather than replacing it, so earlier handlers run first;
        // a later render finds it there and does not append it again.
        var onClick = this.BuildOnClickAttribute();
        // Example: an existing onclick of a(); with handler b(); becomes a();b(); on the first
        // render and stays that way afterward. With no onclick yet, the comparison yields null and
        // the handler becomes the whole attribute.
        if (this.Attributes["onclick"]?.EndsWith(onClick) != true)
            this.Attributes["onclick"] += onClick;
        base.WriteHtml(writer);
    }
}
