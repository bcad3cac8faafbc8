/*
 * Works like ActionButtonContainer but renders flex-action-button-container as its first class
 * instead of action-button-container.
 */
namespace Privobex.Web.Controls.Layout;

public class FlexActionButtonContainer : ActionButtonContainer
{
    public FlexActionButtonContainer() : base()
    {
    }

    public FlexActionButtonContainer(params object?[] content) : base(content)
    {
    }

    public FlexActionButtonContainer(object? content) : base(content)
    {
    }

    private protected override string CssClass => "flex-action-button-container";
}
