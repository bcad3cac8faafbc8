/*
 * Holds one name-value pair for an element attribute; a null value becomes an empty string both
 * when set on an attribute accessor and when written as text.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;

#nullable disable
namespace Privobex.Web.Controls
{
  [Obsolete]
  [EditorBrowsable(EditorBrowsableState.Never)]
  public class ElementAttribute
  {
    public ElementAttribute(string name, object value)
    {
      if (string.IsNullOrEmpty(name))
        throw new ArgumentNullException(nameof (name));
      this.Name = name;
      this.Value = value;
    }

    public string Name { get; }

    public object Value { get; }

    protected internal virtual void SetOnAccessor(IAttributeAccessor attributeSource)
    {
      attributeSource.SetAttribute(this.Name, this.Value?.ToString() ?? string.Empty);
    }

    /// <summary>
    /// Only the value is encoded: Name "title" with value a&lt;b gives title="a&amp;lt;b".
    /// </summary>
    public override string ToString()
    {
      return string.Format("{0}=\"{1}\"", this.Name, HttpUtility.HtmlAttributeEncode((this.Value ?? string.Empty).ToString()));
    }
  }
}
