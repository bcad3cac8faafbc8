/*
 * The thead section of an AhTable: the collection it creates holds AhTableHeaderRow children, and
 * Rows exposes them as that type.
 */
namespace Privobex.Web.Controls;

public class AhTableHead : Element
{
    public SimplePageControl.TypedAccessor<AhTableHeaderRow> Rows => new(this.Controls);

    public AhTableHead() : base("thead")
    {
    }
    public AhTableHead(object content) : base("thead", content)
    {
    }
    public AhTableHead(params object[] content) : base("thead", content)
    {
    }

    protected override SimpleControlCollection CreateControlCollection()
    {
        return new SimpleControlCollection<AhTableHeaderRow>(this);
    }
}
