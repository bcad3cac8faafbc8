namespace Privobex.Web.Controls.SimpleHtml;

public sealed class Option : Element
{
    public Option() : base("option")
    {
    }

    /// <summary>
    /// Text doubles as the submitted value.
    /// </summary>
    public Option(string text) : base("option")
    {
        this.InnerText = text;
        this.Value = text;
    }

    public Option(string text, string value) : base("option")
    {
        this.InnerText = text;
        this.Value = value;
    }

    public Option(string text, string value, bool selected) : base("option")
    {
        this.InnerText = text;
        this.Value = value;
        this.Selected = selected;
    }

    /// <summary>
    /// Gets or sets the value that is submitted to the server.
    /// </summary>
    public string? Value
    {
        get => this.Attributes["value"];
        set => this.Attributes["value"] = value;
    }
    /// <summary>
    /// The HTML &lt;optgroup&gt; that this item is part of.
    /// </summary>
    public string? OptGroup { get; set; }
    public bool Selected
    {
        get => this.Attributes["selected"] == "selected";
        set
        {
            if (value)
                this.Attributes["selected"] = "selected";
            else
                this.Attributes.Remove("selected");
        }
    }

    /// <summary>
    /// When selectedValue is non-null, the select's value overrides this option's own Selected flag
    /// for this render only; null keeps the flag as set.
    /// </summary>
    internal void WriteHtml(SlimHtmlTextWriter writer, string? selectedValue)
    {
        var originalSelected = this.Selected;
        if (selectedValue != null)
        {
            this.Selected = this.Value == selectedValue;
        }

        this.WriteHtml(writer);
        // Restores the flag so a later render or another select sees the option unchanged.
        this.Selected = originalSelected; // just being nice, option could be reused
    }
}
