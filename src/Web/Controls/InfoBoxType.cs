/*
 * Kinds of info box, from None through Error.
 */
namespace Privobex.Web.Controls;

public enum InfoBoxType
{
    None,
    Info,
    Success,
    Warning,
    Error
}
