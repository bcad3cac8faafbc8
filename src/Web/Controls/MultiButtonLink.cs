/*
 * Renders links as list items inside a 'multi-button' div. It keeps its own list of the links so
 * it can count the visible ones at render time.
 */
using System.Collections.Generic;
using System.Linq;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls;

/// <summary>
/// Renders a list of links in a multi-button looking widget similar to the old bootstrap handle
/// </summary>
public sealed class MultiButtonLink : Ul
{
    /// <summary>
    /// Holds only links added through AddLink. Links put into Controls any other way are not
    /// counted.
    /// </summary>
    private readonly List<A> links = new List<A>();

    public MultiButtonLink(IEnumerable<A> links)
    {
        this.IsIdRequired = true;

        foreach (var link in links)
        {
            AddLink(link);
        }
    }

    public MultiButtonLink(params A[] links)
        : this(links.AsEnumerable())
    {
    }

    public void AddLink(A link)
    {
        this.Controls.Add(new Li(link));
        links.Add(link);
    }

    protected override void WriteHtml(SlimHtmlTextWriter writer)
    {
        // With no visible link nothing is written, not even the wrapper. With exactly one visible
        // link, the list gets the 'single' class.
        var visibleCount = links.Count(c => c.Visible);

        if (visibleCount > 0)
        {
            if (visibleCount == 1)
            {
                this.Classes.Add("single");
            }

            // Only A controls placed directly inside Li items get the blur handler.
            foreach (var child in this.Controls.OfType<Li>().SelectMany(l => l.Controls.OfType<A>()))
            {
                child.Attributes["onclick"] += "this.blur();";
            }

            writer.WriteStartTag("div");
            writer.WriteClassAttribute("multi-button");
            base.WriteHtml(writer);
            writer.WriteEndTag();
        }
    }
}
