/*
 * Builds a ul with the tabs and hollow classes that holds Tab items. IEnumerable together with Add
 * lets the tabs be listed in a collection initializer.
 */
using System.Collections;

namespace Privobex.Web.Controls.Layout;

public sealed class SolidTabs : SimpleHtml.Ul, IEnumerable
{
    public SolidTabs()
    {
        this.Classes.Add("tabs");
        this.Classes.Add("hollow");
    }

    public SolidTabs(IEnumerable<Tab> tabs)
        :base(tabs)
    {
        this.Classes.Add("tabs");
        this.Classes.Add("hollow");
    }

    public SolidTabs(params ReadOnlySpan<Tab> tabs)
        : base(ReadOnlySpan<object>.CastUp(tabs))
    {
        this.Classes.Add("tabs");
        this.Classes.Add("hollow");
    }

    public void Add(string text, string href, bool current = false)
    {
        // Each call appends a Tab that links text to href; current marks it with the current-tab
        // class.
        this.Controls.Add(new Tab(text, href, current));
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return this.Controls.GetEnumerator();
    }
}
