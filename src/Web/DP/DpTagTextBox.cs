/*
 * Tag entry component that passes tag creation, placeholder text, the available tags and the
 * selected-tags binding to the client.
 */
using System.Collections.Generic;
using Privobex.Web.ClientResources;
using System.Web;

namespace Privobex.Web.DP
{
    public sealed class DpTagTextBox : DpComponent
    {
        public DpTagTextBox() : base("dp-tagtextbox") { }

        public bool AllowTagCreation { get; set; }
        public string DefaultText { get; set; }
        public KoBindingExpression<IEnumerable<string>> SelectedTags { get; set; }
        public IEnumerable<string> Tags { get; set; }

        protected override IEnumerable<ClientResource> GetClientResources()
        {
            yield return TalroVelWebCR.dp_tagtextbox;
        }

        protected override Dictionary<string, string> GetParameters()
        {
            // DefaultText is encoded as a quoted literal, and null becomes "". Tags is formatted,
            // so a string list is written as JSON. SelectedTags is passed as its binding text.
            return new Dictionary<string, string>
            {
                { "AllowTagCreation", KoBindingExpression.Format(AllowTagCreation) },
                { "DefaultText", HttpUtility.JavaScriptStringEncode(DefaultText, true) },
                { "Tags", KoBindingExpression.Format(Tags) },
                { "SelectedTags", SelectedTags }
            };
        }
    }
}
