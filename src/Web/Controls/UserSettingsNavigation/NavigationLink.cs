/*
 * An `a` element that adds the dropdown, icon and empty-sub classes plus a type-specific icon
 * class on each render, and writes its inner markup with the writer's formatting turned off.
 */
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls.UserSettingsNavigation;

public sealed class NavigationLink : A, IUserNavigationControlsChildControl
{
    public NavigationLink()
    {
    }

    public NavigationDropdownType DropdownType { get; set; }

    protected override void WriteHtml(SlimHtmlTextWriter writer)
    {
        // Any type that is not listed falls back to "nav__settings".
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

        this.Classes.Add("nav__dropdown");
        this.Classes.Add("nav__icon");
        this.Classes.Add("empty-sub");
        this.Classes.Add(getDropdownType());

        base.WriteHtml(writer);
    }
    protected override void WriteInnerHtml(SlimHtmlTextWriter writer)
    {
        // Restores the caller's formatting setting in finally, even if rendering throws.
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
