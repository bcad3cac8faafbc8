/*
 * Obsolete hidden input whose Value reads and writes the "value" attribute, and whose SetValue
 * stores incoming values there unchanged.
 */
using System;

namespace Privobex.Web.Controls
{
    [Obsolete("Use AhHiddenInput", true)]
    public class SimpleHiddenField : AhInputBase
    {
        public SimpleHiddenField() : base("hidden")
        {
        }

        protected override void SetValue(string value) => this.Value = value;
        public string Value
        {
            get => this.Attributes["value"];
            set => this.Attributes["value"] = value;
        }
    }

}
