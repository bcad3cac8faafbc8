using System.Collections;

namespace Privobex.Web.Controls.SimpleHtml;

public class Tr : Element
{
    public Tr() : base("tr")
    {
    }

    // the intent is that object expands into Cell
    // it can be an IEnumerable or a single Cell or whatever
    // otherwise, it will create a single Cell with the contents as one of its contents
    public Tr(object? content) : base("tr", ExpandToCells(content, c => new Td(c)))
    {
    }

    /// <summary>
    /// Each argument becomes its own cell, e.g. new Tr("a", 1) yields two Td cells.
    /// </summary>
    public Tr(params object?[] content) : base("tr", ExpandToCells(content, c => new Td(c)))
    {
    }

    public TypedAccessor<Td> Cells => new TypedAccessor<Td>(this.Controls);

    protected override SimpleControlCollection CreateControlCollection()
    {
        return new SimpleControlCollection<Td>(this);
    }

    /// <summary>
    /// Flattens content into cells: null gives none, a Td passes through, and strings and controls
    /// are wrapped whole. Other enumerables are expanded recursively, and any other value is
    /// wrapped. Strings are tested before IEnumerable so they are not split into characters.
    /// </summary>
    internal static IEnumerable<Td> ExpandToCells(object? content, Func<object?, Td> cellFactory)
    {
        if (content == null)
        {
            yield break;
        }

        if (content is Td td)
        {
            yield return td;
        }
        else if (content is string || content is ISimpleControl)
        {
            yield return cellFactory(content);
        }
        else if (content is IEnumerable enumerable)
        {
            foreach (var subItem in enumerable)
            {
                foreach (var tdItem in ExpandToCells(subItem, cellFactory))
                {
                    yield return tdItem;
                }
            }
        }
        else
        {
            yield return cellFactory(content);
        }
    }
}
