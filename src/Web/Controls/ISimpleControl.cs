namespace Privobex.Web.Controls;

/// <summary>
/// A control that writes itself as HTML.
/// </summary>
public interface ISimpleControl
{
    void WriteHtml(SlimHtmlTextWriter writer);
}
