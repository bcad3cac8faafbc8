/*
 * Chooses how an AlternateUrlAttribute URL is handled; None comes first, so it is the default when
 * RedirectType is unset.
 */
namespace Privobex.Web.PageFree;

public enum RedirectType
{
    None,
    Temporary,
    Permanent
}
