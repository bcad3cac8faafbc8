/*
 * Models an ol element; the Li overloads let a list be built directly from list items.
 */
namespace Privobex.Web.Controls.SimpleHtml;

public class Ol : Element
{
    public Ol()
        : base("ol")
    {
    }

    public Ol(object content)
        : base("ol", content)
    {
    }

    public Ol(params object[] content)
        : base("ol", content)
    {
    }

    public Ol(IEnumerable<Li> listItems)
        : base("ol", listItems)
    {
    }

    /// <summary>
    /// The cast sends the call to the IEnumerable&lt;Li&gt; constructor instead of back to this
    /// one.
    /// </summary>
    public Ol(params Li[] listItems)
        : this((IEnumerable<Li>)listItems)
    {
    }
}
