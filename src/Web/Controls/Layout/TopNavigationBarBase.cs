/*
 * Abstract base that builds a top navigation bar during construction. It holds a logo link to the
 * home URL, a user-controls block with admin and log-out icon buttons, and a navigation list with
 * one item per link from GetNavLinks.
 */
using System.Web;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls.Layout;

public abstract class TopNavigationBarBase : Div
{
    protected TopNavigationBarBase()
    {
        this.Classes.Add("content");
        this.IsIdRequired = false;

        // The abstract members are read here, inside the base constructor. Overrides therefore run
        // before any derived constructor body and see only state set by field initializers. Link
        // visibility is fixed at this point.
        AhControls.Add(
            this.Controls,
            new A(new Img { Classes = { "logo" }, Src = this.LogoUrl })
            {
                Href = this.HomeUrl
            },
            new Div(
                new A
                {
                    Href = this.AdminUrl,
                    Visible = this.IsAdminLinkVisible(),
                    Classes = { "button", "solid", "grey", "icon", "settings" }
                },
                new A
                {
                    Href = this.LogOutUrl,
                    Visible = this.IsUserLinkVisible(),
                    Classes = { "button", "solid", "grey", "icon", "user" }
                }
            )
            {
                Classes = { "user-controls" }
            },
            new Ul(this.GetNavLinks().Select(a => new Li(a))) { Classes = { "navigation" } }
        );
    }

    protected abstract string LogoUrl { get; }

    protected abstract string HomeUrl { get; }

    protected abstract string AdminUrl { get; }

    protected abstract string LogOutUrl { get; }

    protected abstract IEnumerable<A> GetNavLinks();

    protected abstract bool IsAdminLinkVisible();

    protected abstract bool IsUserLinkVisible();
}
