/*
 * Renders a div with the content class inside an extra div with the content-container class.
 */
namespace Privobex.Web.Controls.Layout;

public sealed class ContentContainer : SimpleHtml.Div
{
    public ContentContainer()
    {
        this.Classes.Add("content");
    }

    public ContentContainer(object content)
        : base(content)
    {
        this.Classes.Add("content");
    }

    public ContentContainer(params object?[] content)
        : base(content)
    {
        this.Classes.Add("content");
    }

    public ContentContainer(params ReadOnlySpan<object?> content)
        : base(content)
    {
        this.Classes.Add("content");
    }

    protected override void WriteHtml(SlimHtmlTextWriter writer)
    {
        // The check is repeated here because the outer wrapper is written before the base render
        // runs, so a hidden container writes nothing at all.
        if (!this.Visible)
        {
            return;
        }

        writer.WriteStartTag("div");
        writer.WriteAttribute("class", "content-container");
        base.WriteHtml(writer);
        // Closes the outer content-container div after the inner div has been written.
        writer.WriteEndTag();
    }
}
