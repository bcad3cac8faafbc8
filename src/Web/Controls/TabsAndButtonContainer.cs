using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls;

/// <summary>
/// Represents a Tabby Container that is then followed by some elements
/// </summary>
public class TabsAndButtonContainer : Div
{
    public TabsAndButtonContainer(SimplePageControl tabs, SimplePageControl button)
        : base()
    {
        this.Controls.Add(tabs);
        this.Controls.Add(button);
    }
    protected override void WriteHtml(SlimHtmlTextWriter writer)
    {
        // The class is added at render time, so each render adds it again if the list allows
        // duplicates.
        this.Classes.Add("tabs-and-button-wrapper");
        base.WriteHtml(writer);
    }
}
