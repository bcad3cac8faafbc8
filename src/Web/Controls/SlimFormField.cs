/*
 * Lays out a labelled form field as a div holding a label block, an optional help block and a
 * content block that wraps the children. The class name and the form-field client resource are
 * attached to each instance.
 */
using Privobex.Web.ClientResources;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls;

public sealed class SlimFormField : Div
{
    public SlimFormField(LiteralHtml label)
    {
        // A null label becomes an empty LiteralHtml, so WriteInnerHtml can write Label without a
        // null check.
        this.Label = label ?? new LiteralHtml();
        this.Classes.Add("slim-form-field");
    }
    public SlimFormField(LiteralHtml label, object content) : base(content)
    {
        this.Label = label ?? new LiteralHtml();
        this.Classes.Add("slim-form-field");
    }
    public SlimFormField(LiteralHtml label, params object[] content) : base(content)
    {
        this.Label = label ?? new LiteralHtml();
        this.Classes.Add("slim-form-field");
    }

    public LiteralHtml Label { get; }
    public LiteralHtml HelpText { get; set; }
    public string Category
    {
        // Stored as the data-category attribute on the outer div.
        get => this.Attributes["data-category"];
        set => this.Attributes["data-category"] = value;
    }

    protected override IEnumerable<ClientResource> GetClientResources() => [TalroVelCR.inedojq_formfield];
    protected override void WriteInnerHtml(SlimHtmlTextWriter writer)
    {
        writer.WriteStartTag("div");
        writer.WriteAttribute("class", "label");
        this.Label.WriteHtml(writer);
        writer.WriteEndTag();

        // Help is written only when HelpText exists and its Text is non-empty.
        if (!string.IsNullOrEmpty(this.HelpText?.Text))
        {
            writer.WriteStartTag("div");
            writer.WriteAttribute("class", "help");
            this.HelpText.WriteHtml(writer);
            writer.WriteEndTag();
        }

        writer.WriteStartTag("div");
        writer.WriteAttribute("class", "content");
        // The base writes the child content, so the children end up inside the content div.
        base.WriteInnerHtml(writer);
        writer.WriteEndTag();//inner content div
    }
}
