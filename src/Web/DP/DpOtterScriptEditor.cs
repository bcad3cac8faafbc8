using System.Collections.Generic;
using Privobex.Web.ClientResources;

namespace Privobex.Web.DP
{
    /// <summary>
    /// Script editor component whose read-only flag and text binding are passed to the client as
    /// params.
    /// </summary>
    public sealed class DpOtterScriptEditor : DpComponent
    {
        public DpOtterScriptEditor() : base("dp-otterscripteditor") { }

        public bool ReadOnly { get; set; }
        public KoBindingExpression Text { get; set; }

        protected override IEnumerable<ClientResource> GetClientResources()
        {
            yield return TalroVelWebCR.dp_otterscripteditor;
        }

        protected override Dictionary<string, string> GetParameters()
        {
            // ReadOnly becomes "true" or "false". Text is the binding expression as it stands, so
            // a plain string assigned to it arrives as a quoted literal.
            return new Dictionary<string, string>
            {
                { "ReadOnly", KoBindingExpression.Format(this.ReadOnly) },
                { "Text", this.Text }
            };
        }
    }
}
