/*
 * The tbody section of an AhTable: the control collection it creates is typed to AhTableRow, and
 * Rows gives typed access to it.
 */
namespace Privobex.Web.Controls;

public class AhTableBody : Element
{
    public SimplePageControl.TypedAccessor<AhTableRow> Rows => new(this.Controls);

    public AhTableBody() : base("tbody")
    {
    }
    public AhTableBody(object content) : base("tbody", content)
    {
    }
    public AhTableBody(params object[] content) : base("tbody", content)
    {
    }

    protected override SimpleControlCollection CreateControlCollection()
    {
        return new SimpleControlCollection<AhTableRow>(this);
    }
}
