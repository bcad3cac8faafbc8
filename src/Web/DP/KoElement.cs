using Privobex.Web.Controls;

namespace Privobex.Web.DP
{
    /// <summary>
    /// Provides a Knockout.js virtual element, that consists of HTML comments that would affect the behavior
    /// of the surrounding html elements.
    /// </summary>
    public sealed class KoElement: Element
    {
        public KoElement()
            : base("ko")
        {
        }
        public KoElement(params object[] content)
            : base("ko", content)
        {
        }
        public KoElement(object content)
            : base("ko", content)
        {
        }

        /// <summary>
        /// Written as Knockout containerless comment syntax, for example "&lt;!-- ko if: x --&gt;"
        /// ... "&lt;!-- /ko --&gt;". Only data-bind is emitted, so any other attributes are
        /// dropped.
        /// </summary>
        protected override void WriteHtml(SlimHtmlTextWriter writer)
        {
            writer.Write("<!-- " + this.ElementType + " " + Attributes["data-bind"] + " -->");
            writer.WriteLine();
            WriteInnerHtml(writer);
            writer.WriteLine("<!-- /" + this.ElementType + " -->");
        }
    }
}
