/*
 * Literal that renders its text HTML-encoded and turns line breaks into <br/> tags.
 */
using System.Web;
using System.Web.UI;

namespace Privobex.Web.Controls
{
    [Undisclosed]
    public class HtmlEncodedLiteral : LiteralControl
    {
        public HtmlEncodedLiteral()
        {
        }
        public HtmlEncodedLiteral(string text)
            : base(text)
        {
        }
        protected override void Render(HtmlTextWriter output)
        {
            // Encoding comes before the break replacement so the inserted tags stay markup:
            // "a<b\r\nc" renders as "a&lt;b<br/>c".
            string text = HttpUtility.HtmlEncode(this.Text ?? string.Empty) ?? string.Empty;
            // Windows line endings are collapsed first, so each break becomes one tag with no
            // stray carriage return left behind.
            text = text.Replace("\r\n", "\n");
            text = text.Replace("\n", "<br/>");
            output.Write(text);
        }
    }
}
