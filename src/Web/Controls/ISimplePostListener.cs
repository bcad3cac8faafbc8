/*
 * A control that gets the post's list of validation results together with the post control that
 * triggered it.
 */
using System.Collections.Generic;

namespace Privobex.Web.Controls
{
    [Undisclosed]
    public interface ISimplePostListener : ISimpleControl
    {
        void ProcessPost(IList<ValidationResults> validationResults, ISimplePostControl postbackTrigger);
    }
}
