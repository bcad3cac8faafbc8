/*
 * Renders a script element whose body is ScriptText, written as is; its control collection holds
 * no child controls.
 */
namespace Privobex.Web.Controls;

public sealed class JavascriptBlock : Element
{
    public JavascriptBlock()
        : base("script")
    {
        this.Attributes["type"] = "text/javascript";
    }
    public JavascriptBlock(string scriptText)
        : this()
    {
        this.ScriptText = scriptText;
    }

    public string ScriptText { get; set; }

    protected override void WriteInnerHtml(SlimHtmlTextWriter writer)
    {
        writer.Write(this.ScriptText);
    }

    protected override SimpleControlCollection CreateControlCollection() => SimpleControlCollection.NoControls;
}
