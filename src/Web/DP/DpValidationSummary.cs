/*
 * Validation summary component with no parameters, so its params attribute renders empty.
 */
using System.Collections.Generic;
using Privobex.Web.ClientResources;

namespace Privobex.Web.DP
{
    public sealed class DpValidationSummary : DpComponent
    {
        public DpValidationSummary()
            : base("dp-validationsummary")
        {
        }

        protected override IEnumerable<ClientResource> GetClientResources()
        {
            yield return TalroVelWebCR.dp_validationsummary;
        }

        protected override Dictionary<string, string> GetParameters()
        {
            // An empty map makes DpComponent write params="".
            return new Dictionary<string, string>();
        }
    }
}
