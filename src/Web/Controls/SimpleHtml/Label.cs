/*
 * A `label` element whose For property maps to the "for" attribute.
 */
namespace Privobex.Web.Controls.SimpleHtml;

public sealed class Label : Element
{
    public Label() : base("label")
    {
    }

    public Label(params object[] content) : base("label", content)
    {
    }

    public Label(object content) : base("label", content)
    {
    }

    public string For
    {
        get => this.Attributes["for"];
        set => this.Attributes["for"] = value;
    }
}
