using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls.ButtonLinks;

/// <summary>
/// Renders a button styled hyperlink.
/// </summary>
public class ButtonLink : A
{
    /// <summary>
    /// The order here must match ButtonColor: the enum value minus one is the index. For example,
    /// value 2 maps to "grey".
    /// </summary>
    private static readonly string[] colorNames = ["blue", "grey", "green", "orange", "red", "purple", "light-grey"];

    /// <summary>
    /// Initializes a new instance of the <see cref="ButtonLink"/> class.
    /// </summary>
    public ButtonLink()
    {
        this.Classes.Add("button");
    }
    public ButtonLink(string href, object text) : base(text)
    {
        this.Classes.Add("button");
        this.Href = href;
    }

    /// <summary>
    /// Gets or sets the color scheme for the button.
    /// This may differ depending on the Privobex product
    /// </summary>
    public ButtonColor? Color { get; set; }
    /// <summary>
    /// Gets or sets whether to use solid colors for the button
    /// </summary>
    public bool Solid { get; set; }
    /// <summary>
    /// Gets or sets whether to use hollow colors for the button
    /// </summary>
    public bool Hollow { get; set; }

    private void SetNewColor(ButtonColor newColor)
    {
        // All colour classes are removed first so that only one colour class remains, even across
        // repeated renders.
        foreach (string color in colorNames)
        {
            this.Classes.Remove(color);
        }
        this.Classes.Add(colorNames[(int)newColor - 1]);
    }

    protected override void WriteHtml(SlimHtmlTextWriter writer)
    {
        // Default and null leave any colour class that is already present unchanged.
        if (this.Color.HasValue && this.Color != ButtonColor.Default)
        {
            this.SetNewColor(this.Color.Value);
        }

        // Hollow is applied after Solid, so when both are set the button ends up hollow.
        if (Solid)
        {
            this.Classes.Remove("hollow");
            this.Classes.Add("solid");
        }
        if (Hollow)
        {
            this.Classes.Remove("solid");
            this.Classes.Add("hollow");
        }

        base.WriteHtml(writer);
    }
}

/// <summary>
/// Renders a button styled hyperlink that will close a modal when clicked.
/// </summary>
public class CloseModalButtonLink : ButtonLink
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CloseModalButtonLink"/> class.
    /// </summary>
    public CloseModalButtonLink()
    {
        // The base constructor has already added "button". This Add repeats it.
        this.Classes.Add("button");
        this.Classes.Add("close-modal");

        this.InnerText = "Close";
    }
    public CloseModalButtonLink(string text)
        : this()
    {
        this.InnerText = text;
    }
    public CloseModalButtonLink(object text)
        : this()
    {
        AhControls.Add(this.Controls, text);
    }

    /// <summary>
    /// Gets or sets whether this portlet triggers a refresh upon close (OK or Cancel).
    /// </summary>
    public bool TriggerRefresh { get; set; }

    protected override void WriteHtml(SlimHtmlTextWriter writer)
    {
        // A hidden button writes nothing and skips building the script.
        if (!this.Visible)
            return;

        string formatBool(bool e)
        {
            return e ? "true" : "false";
        }

        var builder = new System.Text.StringBuilder();
        // Inside a framed dialog, the dialog is closed by triggering dialogclose on the parent's
        // iframe. The iframe is then blanked and removed.
        builder.AppendLine("if (parent.jQuery && parent.jQuery.fn.inedojq_frameddialog && parent.jQuery('iframe[name=\"' + window.name + '\"]').length)");
        builder.AppendLine($"parent.jQuery('iframe[name=\"' + window.name + '\"]').trigger('dialogclose',{{refreshOnClose:{formatBool(this.TriggerRefresh)}}}).attr('src','about:blank').remove();");
        builder.AppendLine("else{");
        // In a pop-up window there is no parent dialog, so the opener is reloaded when requested
        // and the window closes itself.
        if (this.TriggerRefresh)
            builder.AppendLine("window.opener.location.reload(true);");
        builder.AppendLine("window.close();");
        builder.AppendLine("}");

        this.Attributes["onclick"] = builder.ToString();

        base.WriteHtml(writer);
    }

}
