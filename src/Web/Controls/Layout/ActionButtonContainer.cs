/*
 * Renders a div whose first class is an overridable CSS class name, and writes its children with
 * the writer's formatting turned off.
 */
namespace Privobex.Web.Controls.Layout;

public class ActionButtonContainer : Web.Controls.SimpleHtml.Div
{
    public ActionButtonContainer() : base()
    {
    }

    public ActionButtonContainer(params object?[] content) : base(content)
    {
    }

    public ActionButtonContainer(params ReadOnlySpan<object?> content) : base(content)
    {
    }

    public ActionButtonContainer(object? content) : base(content)
    {
    }

    private protected virtual string CssClass => "action-button-container";

    protected override void WriteHtml(SlimHtmlTextWriter writer)
    {
        // Inserted at index 0 at render time, so this class comes before any classes that callers
        // added.
        this.Classes.Insert(0, this.CssClass);

        base.WriteHtml(writer);
    }
    protected override void WriteInnerHtml(SlimHtmlTextWriter writer)
    {
        var originalDisableFormatting = writer.DisableFormatting;
        try
        {
            writer.DisableFormatting = true;
            base.WriteInnerHtml(writer);
        }
        finally
        {
            // Restored in finally so the writer's earlier setting survives an exception thrown
            // while rendering children.
            writer.DisableFormatting = originalDisableFormatting;
        }
    }
}
