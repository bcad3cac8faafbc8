/*
 * Renders a div holding an underlined tab strip built from each content's Tab, followed by each
 * content's Div. After the div it writes a script that calls the inedojq_TabbedContainer jQuery
 * method on the div's ID.
 */
using Privobex.Web.ClientResources;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls;

/// <summary>
/// Provides a container for rendering a series of tabs.
/// </summary>
public sealed class TabbedContainer : Div, IMandatoryClientIdPolicyContainer
{
    public TabbedContainer(params TabbedContent[] contents)
        : this((IEnumerable<TabbedContent>)contents)
    {
        // The chained constructor runs first and already rejects a null array; this check adds
        // only the empty case, which fires after the controls are built.
        if (contents == null || contents.Length == 0)
            throw new ArgumentNullException("contents");
    }
    public TabbedContainer(IEnumerable<TabbedContent> contents)
    {
        ArgumentNullException.ThrowIfNull(contents);

        this.Controls.Add(
            new UnderlinedTabs(contents.Select(c => c.Tab)),
            contents.Select(c => c.Contents)
        );
    }

    bool? IMandatoryClientIdPolicyContainer.IsIdRequired => true;

    protected override IEnumerable<ClientResource> GetClientResources()
    {
        yield return TalroVelWebCR.inedojq_AhTabbedContainer;
    }

    protected override void WriteHtml(SlimHtmlTextWriter writer)
    {
        // The div is written first, then the invocation script targeting this container's ID; the
        // invocation is written directly rather than added to Controls.
        base.WriteHtml(writer);

        ((ISimpleControl)new JQueryInvocation(this, "inedojq_TabbedContainer")).WriteHtml(writer);
    }
}
