/*
 * Lets an ISimpleControl sit in an ASP.NET control tree: Render wraps the page writer in a
 * SlimHtmlTextWriter at the same indent, has the inner control write into it, and flushes it
 * before returning.
 */
using System;
using System.Web.UI;

#nullable disable
namespace Privobex.Web.Controls
{
  public sealed class SimpleControlHost : Control, ISimpleControl
  {
    public SimpleControlHost(ISimpleControl control)
    {
      this.Control = control ?? throw new ArgumentNullException(nameof (control));
    }

    public ISimpleControl Control { get; }

    protected override void Render(HtmlTextWriter writer)
    {
      SlimHtmlTextWriter slimWriter = new SlimHtmlTextWriter(writer, writer.Indent);
      this.Control.WriteHtml(slimWriter);
      slimWriter.Flush();
    }

    void ISimpleControl.WriteHtml(SlimHtmlTextWriter writer) => this.Control.WriteHtml(writer);
  }
}
