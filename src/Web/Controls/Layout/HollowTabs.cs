/*
 * Builds a ul with the tabs and hollow classes that holds Tab items. IEnumerable together with
 * Add(text, href, current) lets the tabs be listed in a collection initializer.
 */
using System.Collections;

namespace Privobex.Web.Controls.Layout;

public sealed class HollowTabs : SimpleHtml.Ul, IEnumerable
{
    public HollowTabs()
    {
        this.Classes.Add("tabs");
        this.Classes.Add("hollow");
    }

    public HollowTabs(IEnumerable<Tab> tabs)
        :base(tabs)
    {
        this.Classes.Add("tabs");
        this.Classes.Add("hollow");
    }

    public HollowTabs(params ReadOnlySpan<Tab> tabs)
        : base(ReadOnlySpan<object>.CastUp(tabs))
    {
        this.Classes.Add("tabs");
        this.Classes.Add("hollow");
    }

    public void Add(string text, string href, bool current = false)
    {
        // When current is true, the new Tab gets the current-tab class.
        this.Controls.Add(new Tab(text, href, current));
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return this.Controls.GetEnumerator();
    }
}
