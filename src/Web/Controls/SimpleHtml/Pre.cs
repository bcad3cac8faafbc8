namespace Privobex.Web.Controls.SimpleHtml;

public class Pre : Element
{
    public Pre() : base("pre")
    {
    }

    public Pre(object content) : base("pre", content)
    {
    }

    public Pre(params object[] content) : base("pre", content)
    {
    }

    /// <summary>
    /// Formatting would add line breaks and indentation, which a pre element renders literally as
    /// part of its text.
    /// </summary>
    protected override void WriteHtml(SlimHtmlTextWriter writer)
    {
        // We don't want to insert the line-break character in the contents, it is part of the content
        var originalDisableFormatting = writer.DisableFormatting;
        try
        {
            writer.DisableFormatting = true;
            base.WriteHtml(writer);
        }
        finally
        {
            // Restored in finally so an exception mid-render does not leave formatting off for the
            // rest of the page.
            writer.DisableFormatting = originalDisableFormatting;
        }
    }
}
