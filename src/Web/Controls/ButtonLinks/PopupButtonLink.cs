using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;

namespace Privobex.Web.Controls.ButtonLinks;

/// <summary>
/// Renders a button styled hyperlink that opens a pop-up upon click.
/// </summary>
public class PopupButtonLink : ButtonLink
{
    /// <summary>
    /// Gets or sets whether the popup is resizeable.
    /// </summary>
    public bool PopupWindowResizable { get; set; } = true;
    /// <summary>
    /// Gets or sets whether the popup shows scroll bars.
    /// </summary>
    public bool PopupWindowScrollBars { get; set; } = true;
    /// <summary>
    /// Gets or sets the target window name of the popup.
    /// </summary>
    public string PopupWindowTarget { get; set; } = "_blank";
    /// <summary>
    /// Gets the width of the pop-up being opened by the link.
    /// </summary>
    public int WindowWidth { get; set; } = 640;
    /// <summary>
    /// Gets the height of the pop-up being opened by the link.
    /// </summary>
    public int WindowHeight { get; set; } = 480;

    /// <summary>
    /// Initializes a new instance of the <see cref="PopupButtonLink"/> class.
    /// </summary>
    public PopupButtonLink()
    {
    }

    /// <summary>
    /// Gets or sets whether this popup will auto adjust to fit the scereen its opening on (80% width/height of screen).
    /// </summary>
    public bool AutoSizePopupToScreenWidth { get; set; }

    protected override void WriteHtml(SlimHtmlTextWriter writer)
    {
        var builder = new System.Text.StringBuilder();
        // The Href value is JavaScript-encoded because it is placed inside a single-quoted script
        // string.
        builder.AppendFormat("'{0}', ", System.Web.HttpUtility.JavaScriptStringEncode(this.Href));
        // When the target is empty, the client falls back to "_blank".
        builder.AppendFormat("'{0}' || '_blank', ", this.PopupWindowTarget);
        builder.AppendFormat("'width={0},height={1},toolbar=no,menubar=no,scrollbars={2},location=no,status=no,resizable={3}'",
             this.AutoSizePopupToScreenWidth ? "' + 0.8 * screen.width + '" : this.WindowWidth.ToString(),
             this.AutoSizePopupToScreenWidth ? "' + 0.8 * screen.height + '" : this.WindowHeight.ToString(),
             this.PopupWindowScrollBars ? "yes" : "no",
             this.PopupWindowResizable ? "yes" : "no");

        // Returning false stops the link from also navigating to its Href in the current window.
        this.Attributes["onclick"] = $"window.open({builder});return false;";

        base.WriteHtml(writer);
    }
}
