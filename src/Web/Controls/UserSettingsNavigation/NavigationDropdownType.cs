/*
 * Kinds of navigation dropdown, with Settings as the default.
 */
namespace Privobex.Web.Controls.UserSettingsNavigation;

public enum NavigationDropdownType
{
    Settings,
    User,
    Calendar
}
