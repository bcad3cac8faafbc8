/*
 * Builds a div with the banner-section class that can show an optional text label ahead of its
 * content. Every constructor adds the class, and the label overloads also set Label.
 */
namespace Privobex.Web.Controls.Layout;

public sealed class BannerSection : Element
{
    public BannerSection() : base("div")
    {
        this.Classes.Add("banner-section");
    }

    public BannerSection(params ReadOnlySpan<object?> content) : base("div", content)
    {
        this.Classes.Add("banner-section");
    }

    public BannerSection(params object?[] content) : base("div", content)
    {
        this.Classes.Add("banner-section");
    }

    public BannerSection(object? content) : base("div", content)
    {
        this.Classes.Add("banner-section");
    }

    public BannerSection(string label) : base("div")
    {
        this.Label = label;
        this.Classes.Add("banner-section");
    }

    public BannerSection(string label, params object?[] content) : base("div", content)
    {
        this.Label = label;
        this.Classes.Add("banner-section");
    }

    public BannerSection(string label, object? content) : base("div", content)
    {
        this.Label = label;
        this.Classes.Add("banner-section");
    }

    /// <summary>
    /// Settable after construction; it is read only when the inner HTML is written.
    /// </summary>
    public string? Label { get; set; }

    protected override void WriteInnerHtml(SlimHtmlTextWriter writer)
    {
        // A null or empty Label writes no label element. Otherwise the text is HTML-encoded and
        // written before the children that the base class renders.
        if (!string.IsNullOrEmpty(this.Label))
        {
            writer.WriteStartTag("label");
            writer.WriteEncodedText(this.Label);
            writer.WriteEndTag();
        }
        base.WriteInnerHtml(writer);
    }
}
