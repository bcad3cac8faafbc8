/*
 * Six status values in declared order, with Success as the zero default.
 */
namespace Privobex.Web.DP
{
    public enum DpStatusType
    {
        Success,
        NotApplicable,
        Pending,
        Loading,
        Warning,
        Failed
    }
}
