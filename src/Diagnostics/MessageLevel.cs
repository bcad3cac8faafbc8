/*
 * Ranks message severity, with values rising by ten from Debug to Error.
 */
namespace Privobex.Diagnostics
{
    public enum MessageLevel
    {
        Debug = 0,
        Information = 10,
        Warning = 20,
        Error = 30
    }
}
