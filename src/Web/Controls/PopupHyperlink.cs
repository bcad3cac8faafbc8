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

    /// <summary>
    /// Builds a window.open call whose feature string is spliced together with client-side
    /// expressions whenever a size is unset.
    /// </summary>
    protected override void WriteHtml(SlimHtmlTextWriter writer)
    {
        var onClickEventAppendum = new StringBuilder();
        onClickEventAppendum.Append("window.open(");
        onClickEventAppendum.Append("this.href");
        onClickEventAppendum.Append(",this.target || '_blank'");
        onClickEventAppendum.Append(",'");
        if (this.WindowWidth != null)
        {
            onClickEventAppendum.Append($"width={this.WindowWidth}");
        }
        else
        {
            // With no width set, the popup is 90% of the available screen width, capped at 1280;
            // e.g. 1920 gives 1280 and 1200 gives 1080.
            onClickEventAppendum.Append("width=' + Math.min(1280, window.screen.availWidth * .9) +'");
        }
        if (this.WindowHeight != null)
        {
            onClickEventAppendum.Append($",height={this.WindowHeight}");
        }
        else
        {
            // Same rule for height, capped at 800; e.g. 1080 gives 800.
            onClickEventAppendum.Append(",height=' + Math.min(800, window.screen.availHeight * .9) + '");
        }
        onClickEventAppendum.Append(",toolbar=no,menubar=no");
        onClickEventAppendum.Append($",scrollbars={(this.ScrollBars ? "yes" : "no")}");
        onClickEventAppendum.Append(",location=no,status=no,");
        onClickEventAppendum.Append($",resizable={(this.Resizable ? "yes" : "no")}");
        onClickEventAppendum.Append("'");

        onClickEventAppendum.Append(")");
        onClickEventAppendum.Append(";");

        // With no existing handler, returning false stops the link from navigating in the current
        // window as well.
        if (string.IsNullOrEmpty(this.Attributes["onclick"]))
        {
            onClickEventAppendum.Append("return false;"); //prevent the link from actually going
        }
        else
        {
            onClickEventAppendum.Append(this.Attributes["onclick"]); //make this function a last call in the onclick (to prevent undesired redirection if an earlier function returns false).
        }

        // The built code already ends with any existing handler, so it replaces the attribute.
        this.Attributes["onclick"] = onClickEventAppendum.ToString();
        base.WriteHtml(writer);
    }
}
