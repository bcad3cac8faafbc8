/*
 * An `i` element that passes any content on to Element.
 */
namespace Privobex.Web.Controls.SimpleHtml;
public class I : Element
{
    public I() : base("i") { }
    public I(object content) : base("i", content) { }
    public I(params object[] content) : base("i", content) { }
};
