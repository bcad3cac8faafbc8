/*
 * Builds an li holding a single anchor, and adds the current-tab class when current is true.
 */
namespace Privobex.Web.Controls.Layout;

public sealed class Tab : SimpleHtml.Li
{
    public Tab(string text, string href, bool current = false)
        : base(new SimpleHtml.A(text) { Href = href })
    {
        if (current)
        {
            this.Classes.Add("current-tab");
        }
    }

    /// <summary>
    /// Takes object text so the link content need not be a plain string.
    /// </summary>
    public Tab(object text, string href, bool current = false)
        : base(new SimpleHtml.A(text) { Href = href })
    {
        if (current)
        {
            this.Classes.Add("current-tab");
        }
    }

    public Tab(SimpleHtml.A a, bool current = false)
        : base(a)
    {
        if (current)
        {
            this.Classes.Add("current-tab");
        }
    }
}
