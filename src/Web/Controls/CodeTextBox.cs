/*
 * Renders a textarea and a jQuery invocation of the code-editor plugin. The plugin options are
 * ReadOnly, Mode and two display flags. Each flag follows !ReadOnly unless it has been set
 * explicitly.
 */
using Privobex.Web.ClientResources;

namespace Privobex.Web.Controls;

public class CodeTextBox : AhTextArea, IMandatoryClientIdPolicyContainer
{
    /// <summary>
    /// Null means not set explicitly, so the getter falls back to !ReadOnly.
    /// </summary>
    private bool? showLineNumbers;
    private bool? highlightActiveLine;

    /// <summary>
    /// The jQuery invocation targets the element by ID.
    /// </summary>
    bool? IMandatoryClientIdPolicyContainer.IsIdRequired => true;

    /// <summary>
    /// E.g. a read-only box shows no line numbers unless this is set to true.
    /// </summary>
    public bool ShowLineNumbers
    {
        get => this.showLineNumbers ?? !this.ReadOnly;
        set => this.showLineNumbers = value;
    }
    public string Mode { get; set; }
    public bool HighlightActiveLine
    {
        get => this.highlightActiveLine ?? !this.ReadOnly;
        set => this.highlightActiveLine = value;
    }

    protected override void WriteHtml(SlimHtmlTextWriter writer)
    {
        if (!this.Visible)
            return;

        base.WriteHtml(writer);

        ((ISimpleControl)new JQueryInvocation(this, "inedojq_codeeditor", new
        {
            ReadOnly = this.ReadOnly,
            ShowLineNumbers = this.ShowLineNumbers,
            HighlightActiveLine = this.HighlightActiveLine,
            Mode = this.Mode
        })).WriteHtml(writer);
    }
}
