/*
 * Models a ul element; the Li overloads let a list be built directly from list items.
 */
namespace Privobex.Web.Controls.SimpleHtml;

public class Ul : Element
{
    public Ul() 
        : base("ul")
    {
    }

    public Ul(object content)
        : base("ul", content)
    {
    }

    public Ul(params object[] content)
        : base("ul", content)
    {
    }

    public Ul(params ReadOnlySpan<object> content)
        : base("ul", content)
    {
    }

    public Ul(IEnumerable<Li> listItems)
        : base("ul", listItems)
    {
    }

    /// <summary>
    /// The cast sends the call to the IEnumerable&lt;Li&gt; constructor instead of back to this
    /// one.
    /// </summary>
    public Ul(params Li[] listItems)
        : this((IEnumerable<Li>)listItems)
    {
    }
}
