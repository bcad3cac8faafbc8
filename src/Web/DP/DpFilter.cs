/*
 * Filter component with a list of query keys that it passes to the client script as an array.
 */
using System.Collections.Generic;
using Privobex.Web.ClientResources;

namespace Privobex.Web.DP
{
    public sealed class DpFilter : DpComponent
    {
        public List<string> QueryKeys { get; } = new List<string>();
        
        public DpFilter(object content) : base("dp-filter", content) { }
        public DpFilter(params object[] content) : base("dp-filter", content) { }

        public bool AlwaysSetUrl { get; set; }

        protected override IEnumerable<ClientResource> GetClientResources()
        {
            yield return TalroVelWebCR.dp_filter;
        }

        protected override Dictionary<string, string> GetParameters()
        {
            // Keys are joined without quotes, so ["a","b"] renders as [a,b], and each key is read
            // as script expression text.
            return new Dictionary<string, string>
            {
                { "QueryKeys", "[" + string.Join(",", this.QueryKeys) + "]" }
            };
        }
    }
}
