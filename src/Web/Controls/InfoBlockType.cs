/*
 * Kinds of info block, with None as the default.
 */
namespace Privobex.Web.Controls;

public enum InfoBlockType
{
    None,
    Info,
    Success,
    Warning,
    Error,
    Drifted,
    Pending,
    Unknown,
    Executing
}
