/*
 * Status image component that shows a status and a size, with Success and 14 as defaults.
 */
using System.Collections.Generic;
using Privobex.Web.Controls;
using Privobex.Web.ClientResources;

namespace Privobex.Web.DP
{
    public sealed class DpStatusImg : DpComponent
    {
        /// <summary>
        /// A DpStatusType value sets a literal, while a string sets a client binding expression.
        /// </summary>
        public KoBindingExpression<DpStatusType> Status { get; set; } = DpStatusType.Success;
        public CssUnit Size { get; set; } = 14;

        public DpStatusImg()
            : base("dp-statusimg")
        {
        }

        protected override IEnumerable<ClientResource> GetClientResources()
        {
            yield return TalroVelWebCR.dp_statusimg;
        }

        protected override Dictionary<string, string> GetParameters()
        {
            // Status renders either the binding text or the literal formatted by
            // KoBindingExpression.Format, which writes an enum as its integer value.
            return new Dictionary<string, string>
            {
                { "Status", Status.ToString() },
                { "Size", KoBindingExpression.Format(Size) }
            };
        }
    }
}
