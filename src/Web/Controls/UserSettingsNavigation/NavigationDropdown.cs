/*
 * A `div` dropdown that, on its first render, adds its class, an icon span and a container holding
 * a list of Links. The icon class is chosen from DropdownType. The inner markup is written with
 * the writer's formatting turned off.
 */
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls.UserSettingsNavigation;

public sealed class NavigationDropdown : Div, IUserNavigationControlsChildControl
{
    /// <summary>
    /// Turned into the list only on the first render.
    /// </summary>
    public List<Li> Links { get; set; }

    public NavigationDropdown(NavigationDropdownType type)
    {
        this.DropdownType = type;
        this.Links = [];
    }

    public NavigationDropdown(NavigationDropdownType type, params Li[] links) : this(type)
    {
        this.DropdownType = type;
        this.Links.AddRange(links);

    }

    private string CssClass { get => "nav__dropdown"; }

    public NavigationDropdownType DropdownType { get; set; }
    private bool childrenAdded;
    protected override void WriteHtml(SlimHtmlTextWriter writer)
    {
        // Maps the dropdown type to an icon class; any value that is not listed falls back to
        // "nav__settings".
        string getDropdownType()
        {
            switch (this.DropdownType)
            {
                case NavigationDropdownType.User:
                    return "nav__user";
                case NavigationDropdownType.Calendar:
                    return "nav__calendar";
                case NavigationDropdownType.Settings:
                    return "nav__settings";
                default:
                    return "nav__settings";
            }
        }

        // Children and classes are added on the first render only, so the same instance can be
        // rendered again (as a partial render does).
        if (!this.childrenAdded)
        {
            this.childrenAdded = true;
            this.Classes.Insert(0, this.CssClass);
            this.Controls.Add(new Span { Classes = { "nav__icon", getDropdownType() } });
            this.Controls.Add(new Div(new Ul(this.Links) { Classes = { "nav__navigation" } }) { Classes = { "nav__container" } });
        }
        // A tabindex of -1 makes the element focusable by script or click but not by the Tab key.
        this.Attributes["tabindex"] = "-1";

        base.WriteHtml(writer);
    }

    protected override void WriteInnerHtml(SlimHtmlTextWriter writer)
    {
        // Formatting is turned off for the children and the previous setting is restored in
        // finally, even if rendering throws.
        bool disableFormattingPrev = writer.DisableFormatting;
        try
        {
            writer.DisableFormatting = true;
            base.WriteInnerHtml(writer);
        }
        finally
        {
            writer.DisableFormatting = disableFormattingPrev;
        }
    }
}
