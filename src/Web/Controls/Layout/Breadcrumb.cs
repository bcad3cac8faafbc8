/*
 * Builds a ul with the breadcrumb class whose items are links. IEnumerable together with Add(name,
 * href) lets the items be listed in a collection initializer.
 */
using System.Collections;

namespace Privobex.Web.Controls.Layout;

public sealed class Breadcrumb : SimpleHtml.Ul, IEnumerable
{
    public Breadcrumb()
    {
        this.Classes.Add("breadcrumb");
    }

    public Breadcrumb(params SimpleHtml.Li[] listItems)
        : base(listItems)
    {
        this.Classes.Add("breadcrumb");
    }

    public Breadcrumb(IEnumerable<SimpleHtml.Li> listItems)
        : base(listItems)
    {
        this.Classes.Add("breadcrumb");
    }

    public void Add(string name, string href)
    {
        // Each call appends one li that wraps an anchor with the given text and href.
        this.Controls.Add(new SimpleHtml.Li(new SimpleHtml.A(name) { Href = href }));
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return this.Controls.GetEnumerator();
    }
}
