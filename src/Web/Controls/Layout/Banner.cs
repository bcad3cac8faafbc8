/*
 * Renders a content div inside two wrapper divs: an outer one with the id banner-wrapper and the
 * WrapperCssClasses, and an inner one with the content-container and banner classes. The title
 * constructors wrap their argument in an H1 inside a single BannerSection.
 */
namespace Privobex.Web.Controls.Layout;

public sealed class Banner : Element
{
    public ClassCollection WrapperCssClasses { get; } = new ClassCollection();

    public Banner()
        : base("div")
    {
        this.Classes.Add("content");
    }

    public Banner(string? titleSection)
        : base("div", new BannerSection(new SimpleHtml.H1(titleSection)))
    {
        this.Classes.Add("content");
    }

    public Banner(object? titleSection)
        : base("div", new BannerSection(new SimpleHtml.H1(titleSection)))
    {
        this.Classes.Add("content");
    }

    public Banner(params ReadOnlySpan<BannerSection> content)
        : base("div", ReadOnlySpan<object?>.CastUp(content))
    {
        this.Classes.Add("content");
    }

    public Banner(IEnumerable<BannerSection> content)
        : base("div", content)
    {
        this.Classes.Add("content");
    }

    protected override void WriteHtml(SlimHtmlTextWriter writer)
    {
        // A hidden banner writes neither wrapper, not only its content.
        if (!this.Visible)
        {
            return;
        }

        writer.WriteStartTag("div");
        writer.WriteAttribute("id", "banner-wrapper");
        writer.WriteClassAttribute(this.WrapperCssClasses);
        writer.WriteStartTag("div");
        writer.WriteAttribute("class", "content-container banner");
        base.WriteHtml(writer);
        // These close the inner wrapper first, then the outer one.
        writer.WriteEndTag();
        writer.WriteEndTag();
    }
}
