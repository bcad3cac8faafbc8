/*
 * An `h5` element; each constructor passes "h5" and any content on to Element.
 */
namespace Privobex.Web.Controls.SimpleHtml;

public class H5 : Element
{
    public H5() : base("h5")
    {
    }

    public H5(object content) : base("h5", content)
    {
    }

    public H5(params object[] content) : base("h5", content)
    {
    }
}
