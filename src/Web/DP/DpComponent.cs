/*
 * Renders a named client component: each subclass returns name/value pairs, and WriteHtml joins
 * them into the element's params attribute before the element writes its own markup.
 */
using System.Collections.Generic;
using System.Linq;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;

namespace Privobex.Web.DP
{
    public abstract class DpComponent : Element
    {
        protected abstract Dictionary<string, string> GetParameters();

        public DpComponent(string componentName) : base(componentName) { }
        public DpComponent(string componentName, params object[] content) : base(componentName, content) { }
        public DpComponent(string componentName, object content) : base(componentName, content) { }

        protected override void WriteHtml(SlimHtmlTextWriter writer)
        {
            // Example: {QueryKeys: "[a,b]"} becomes params="QueryKeys: [a,b]". Values are inserted
            // as they are, so each subclass must return text that is already a valid script
            // expression.
            this.Attributes["params"] = string.Join(", ", from k in this.GetParameters() select k.Key + ": " + k.Value);
            base.WriteHtml(writer);
        }
    }
}
