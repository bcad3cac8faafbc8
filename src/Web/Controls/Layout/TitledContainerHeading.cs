using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls.Layout;

/// <summary>
/// Renders an h2 followed by a "controls" div. The div is always added, even when it holds no
/// controls.
/// </summary>
public sealed class TitledContainerHeading : SimplePageControl
{
    private readonly H2ish h2Head = new();
    private readonly Div divControls = new() { Classes = { "controls" } };

    /// <summary>
    /// Initializes a new instance of the <see cref="TitledContainerHeading"/> class.
    /// </summary>
    /// <param name="headingContent">Content of the heading.</param>
    public TitledContainerHeading(object headingContent)
    {
        ArgumentNullException.ThrowIfNull(headingContent);

        // The heading content goes inside the h2, and the h2 is then added before the controls div
        // so the title renders first.
        AhControls.Add(this.h2Head.Controls, headingContent);
        AhControls.Add(this.Controls, this.h2Head, this.divControls);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="TitledContainerHeading"/> class.
    /// </summary>
    /// <param name="headingContent">Content of the heading.</param>
    /// <param name="controlsContent">The controls content.</param>
    public TitledContainerHeading(object headingContent, object controlsContent)
        : this(headingContent)
    {
        // Controls content is required here. Passing null throws rather than leaving the div
        // empty.
        ArgumentNullException.ThrowIfNull(controlsContent);

        AhControls.Add(this.divControls.Controls, controlsContent);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="TitledContainerHeading"/> class.
    /// </summary>
    /// <param name="headingContent">Content of the heading.</param>
    /// <param name="controlsContent">The controls content.</param>
    public TitledContainerHeading(object headingContent, params object[] controlsContent)
        : this(headingContent)
    {
        ArgumentNullException.ThrowIfNull(controlsContent);

        AhControls.Add(this.divControls.Controls, controlsContent);
    }

    /// <summary>
    /// An h2 element whose tag name can be changed through SetElementType.
    /// </summary>
    private sealed class H2ish : Element
    {
        public H2ish()
            : base("h2")
        {
        }

        public void SetElementType(string value) => this.ElementType = value;
    }

}
