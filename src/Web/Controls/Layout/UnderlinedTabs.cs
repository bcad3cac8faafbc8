/*
 * A tab list styled with the tabs and underlined classes, built from Tab items or added one tab at
 * a time.
 */
using System.Collections;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;

namespace Privobex.Web.Controls.Layout;

public sealed class UnderlinedTabs : Ul, IEnumerable
{
    public UnderlinedTabs()
    {
        this.Classes.Add("tabs");
        this.Classes.Add("underlined");
    }

    public UnderlinedTabs(IEnumerable<Tab> tabs)
        : base(tabs)
    {
        this.Classes.Add("tabs");
        this.Classes.Add("underlined");
    }

    public void Add(string text, string href, bool current = false) => this.Controls.Add(new Tab(text, href, current));
    public void Add(object text, string href, bool current = false) => this.Controls.Add(new Tab(text, href, current));

    /// <summary>
    /// Implementing IEnumerable alongside the Add overloads enables collection-initializer syntax.
    /// Enumeration walks the child controls.
    /// </summary>
    IEnumerator IEnumerable.GetEnumerator() => this.Controls.GetEnumerator();
}
