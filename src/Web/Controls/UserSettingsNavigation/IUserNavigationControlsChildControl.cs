namespace Privobex.Web.Controls.UserSettingsNavigation;

/// <summary>
/// Marks a control that may stand in <see cref="UserNavigationControls"/>.
/// </summary>
public interface IUserNavigationControlsChildControl
{
}
