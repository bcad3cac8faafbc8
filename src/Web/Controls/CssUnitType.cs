/*
 * Units of a CSS length, with Unspecified as the default.
 */
namespace Privobex.Web.Controls;

public enum CssUnitType
{
    Unspecified,
    Pixels,
    Percent,
    Points,
    Em
}
