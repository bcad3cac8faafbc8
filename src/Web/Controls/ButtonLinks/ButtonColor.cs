namespace Privobex.Web.Controls.ButtonLinks;

/// <summary>
/// The colour of a button link; the order matches the class names that ButtonLink writes.
/// </summary>
public enum ButtonColor
{
    Default,
    Blue,
    Grey,
    Green,
    Orange,
    Red,
    Purple,
    LightGrey
}
