/*
 * A `div` that puts the two user-controls classes at the front of its class list on each render,
 * and writes its children with formatting turned off.
 */
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls.UserSettingsNavigation;

public sealed class UserNavigationControls : Div
{
    public UserNavigationControls()
    {
    }
    protected override void WriteHtml(SlimHtmlTextWriter writer)
    {
        // Inserted at positions 0 and 1 so that they come before any classes added by the caller.
        this.Classes.Insert(0, "user-controls");
        this.Classes.Insert(1, "user-controls--v2");

        base.WriteHtml(writer);
    }

    protected override void WriteInnerHtml(SlimHtmlTextWriter writer)
    {
        // Restores the caller's formatting setting in finally, even if a child throws.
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
