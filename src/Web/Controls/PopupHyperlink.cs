/*
 * Renders an anchor whose onclick opens its href in a new window sized by the window properties.
 * Normal navigation is stopped unless an existing onclick handler follows the open call.
 */
using System.Text;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls;

public sealed class PopupHyperlink : A
{
    public PopupHyperlink()
    {
    }
    public PopupHyperlink(string href, string text)
    {
        this.Href = href;
        this.InnerText = text;
    }
    public PopupHyperlink(string href, object text)
        : base(text)
    {
        this.Href = href;
    }

    public int? WindowHeight { get; set; }
    public int? WindowWidth { get; set; }
    public bool ScrollBars { get; set; }
    public bool Resizable { get; set; } = true;

    protected override void WriteHtml(SlimHtmlTextWriter writer)
    {
        var onClickScript = new StringBuilder();
        onClickScript.Append("window.open(");
        onClickScript.Append("this.href");
        onClickScript.Append(",this.target || '_blank'");
        onClickScript.Append(",'");
        // Fixed sizes are written as plain numbers. An unset size closes the quoted string and
        // splices in a JavaScript expression, so WindowWidth 800 with no height yields
        // 'width=800,height=' + Math.min(800, window.screen.availHeight * .9) + ',toolbar=no...'.
        if (this.WindowWidth != null)
        {
            onClickScript.Append($"width={this.WindowWidth}");
        }
        else
        {
            // The default width is 90% of the available screen width, capped at 1280 pixels.
            onClickScript.Append("width=' + Math.min(1280, window.screen.availWidth * .9) +'");
        }
        if (this.WindowHeight != null)
        {
            onClickScript.Append($",height={this.WindowHeight}");
        }
        else
        {
            onClickScript.Append(",height=' + Math.min(800, window.screen.availHeight * .9) + '");
        }
        onClickScript.Append(",toolbar=no,menubar=no");
        onClickScript.Append($",scrollbars={(this.ScrollBars ? "yes" : "no")}");
        onClickScript.Append(",location=no,status=no,");
        onClickScript.Append($",resizable={(this.Resizable ? "yes" : "no")}");
        onClickScript.Append("'");

        onClickScript.Append(")");
        onClickScript.Append(";");

        if (string.IsNullOrEmpty(this.Attributes["onclick"]))
        {
            onClickScript.Append("return false;"); //prevent the link from actually going
        }
        else
        {
            onClickScript.Append(this.Attributes["onclick"]); //make this function a last call in the onclick (to prevent undesired redirection if an earlier function returns false).
        }

        // The built code already ends with any existing handler, so it replaces the attribute.
        this.Attributes["onclick"] = onClickScript.ToString();
        base.WriteHtml(writer);
    }
}
