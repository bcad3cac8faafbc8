/*
 * Builds a div with the left-aligned class, either empty or holding the given content. Each
 * constructor adds the class after the base constructor has run.
 */
namespace Privobex.Web.Controls.Layout;

public class LeftAlignedButtonContainer : SimpleHtml.Div
{
    public LeftAlignedButtonContainer()
    {
        this.Classes.Add("left-aligned");
    }

    public LeftAlignedButtonContainer(object content)
        : base(content)
    {
        this.Classes.Add("left-aligned");
    }

    public LeftAlignedButtonContainer(params object?[] content)
        : base(content)
    {
        this.Classes.Add("left-aligned");
    }
}
