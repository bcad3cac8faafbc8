/*
 * Same-named subclass that exposes the base element attribute in this namespace.
 */
namespace Privobex.Web.Controls.SimpleHtml
{
    public class ElementAttribute : Privobex.Web.Controls.ElementAttribute
    {
        public ElementAttribute(string name, object value)
            : base(name, value)
        {
        }
    }
}
