using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls.Layout;

/// <summary>
/// Renders left and right columns using space-separated inline blocks. It can also be used by simply accessing the
/// calling the .Left and .Right properties.
/// <code>
/// var twoColumn = new TwoColumnContainer();
/// twoColumn.Left.Controls.Add( new Div { InnerText = "This goes on the left." });
/// twoColumn.Right.Controls.Add( new Div { InnerText = "This goes on the right." });
/// </code>
/// <note>
/// The two columns may not always be of equal width, depending on their content. 
/// </note>
/// </summary>
public class TwoColumnContainer : Div
{
    /// <summary>
    /// Creates a new instance of the TwoColumnContainer.
    /// </summary>
    public TwoColumnContainer()
        : this(new Div(), new Div())
    {
    }
    /// <summary>
    /// Creates a new instance of the TwoColumnContainer.
    /// </summary>
    /// <param name="left">The element to render in the left column.</param>
    /// <param name="right">The element to render in the right column.</param>
    public TwoColumnContainer(Element left, Element right)
    {
        // Both columns are required. Passing null for either throws before any child is added.
        if (left == null) throw new ArgumentNullException(nameof(left));
        if (right == null) throw new ArgumentNullException(nameof(right));
            
        this.Left = left;
        this.Right = right;

        // Left is added before Right, and that child order decides which column renders first.
        this.Controls.Add(this.Left);
        this.Controls.Add(this.Right);
            
        this.Classes.Add("two-column-container");
    }

    /// <summary>
    /// Gets the element reference for the left column.
    /// </summary>
    public Element Left { get; }
    /// <summary>
    /// Gets the element reference for the right column.
    /// </summary>
    public Element Right { get; }
}
