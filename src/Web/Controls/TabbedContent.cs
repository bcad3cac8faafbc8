/*
 * Pairs a tab header with a div of its content, wrapping a plain tab name in a Tab that links to
 * '#'.
 */
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls;

/// <summary>
/// Represents a Tab and Contents of a TabbedContainer.
/// </summary>
public sealed class TabbedContent
{
    public TabbedContent(object tabName, object contents)
        : this(tabName, [contents])
    {
        // Runs after the chained constructor, which accepts the one-element array even when it
        // holds null, so a null single content is rejected only here.
        ArgumentNullException.ThrowIfNull(contents);
    }
    public TabbedContent(object tabName, params object[] contents)
    {
        if (contents == null || contents.Length == 0)
            throw new ArgumentNullException("contents");
        ArgumentNullException.ThrowIfNull(tabName);

        this.Tab = tabName as Tab ?? new Tab(tabName, "#");
        this.Contents = new(contents);
    }

    public Tab Tab { get; }
    public Div Contents { get; }
}
