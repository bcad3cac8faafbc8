/*
 * Builds a div with the titled-container class whose first child is a heading control, optionally
 * followed by content. Every constructor adds the class, sets the read-only Heading once and
 * places it before any content. Heading therefore always refers to the child that renders first.
 */
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls.Layout;

/// <summary>
/// Renders a content pane (<c>titled-container</c>) with a required heading
/// (<see cref="TitledContainerHeading"/>), and an optional "controls" section.
/// </summary>
public sealed class TitledContainer : Div
{
    /// <summary>
    /// Only the heading is null-checked here. A string or object heading is wrapped in a new
    /// TitledContainerHeading.
    /// </summary>
    public TitledContainer(string heading)
    {
        ArgumentNullException.ThrowIfNull(heading);

        this.Classes.Add("titled-container");
        this.Heading = new TitledContainerHeading(heading);
        this.Controls.Add(this.Heading);
    }
    public TitledContainer(object heading)
    {
        ArgumentNullException.ThrowIfNull(heading);

        this.Classes.Add("titled-container");
        this.Heading = new TitledContainerHeading(heading);
        this.Controls.Add(this.Heading);
    }
    /// <summary>
    /// Heading and content go into the children through a single AhControls.Add call, heading
    /// first, so the content follows it. Content itself is not null-checked.
    /// </summary>
    public TitledContainer(string heading, object content)
    {
        ArgumentNullException.ThrowIfNull(heading);

        this.Classes.Add("titled-container");
        this.Heading = new TitledContainerHeading(heading);
        AhControls.Add(this.Controls, this.Heading, content);
    }
    public TitledContainer(object heading, object content)
    {
        ArgumentNullException.ThrowIfNull(heading);

        this.Classes.Add("titled-container");
        this.Heading = new TitledContainerHeading(heading);
        AhControls.Add(this.Controls, this.Heading, content);
    }
    /// <summary>
    /// These params overloads let callers pass several content items after the heading in one call.
    /// </summary>
    public TitledContainer(string heading, params object[] content)
    {
        ArgumentNullException.ThrowIfNull(heading);

        this.Classes.Add("titled-container");
        this.Heading = new TitledContainerHeading(heading);
        AhControls.Add(this.Controls, this.Heading, content);
    }
    public TitledContainer(object heading, params object[] content)
    {
        ArgumentNullException.ThrowIfNull(heading);

        this.Classes.Add("titled-container");
        this.Heading = new TitledContainerHeading(heading);
        AhControls.Add(this.Controls, this.Heading, content);
    }
    /// <summary>
    /// An existing heading instance is used as given, so callers can first build it with its own
    /// controls section.
    /// </summary>
    public TitledContainer(TitledContainerHeading heading)
    {
        ArgumentNullException.ThrowIfNull(heading);

        this.Classes.Add("titled-container");
        this.Heading = heading;
        this.Controls.Add(this.Heading);
    }
    public TitledContainer(TitledContainerHeading heading, object content)
    {
        ArgumentNullException.ThrowIfNull(heading);

        this.Classes.Add("titled-container");
        this.Heading = heading;
        AhControls.Add(this.Controls, this.Heading, content);
    }
    public TitledContainer(TitledContainerHeading heading, params object[] content)
    {
        ArgumentNullException.ThrowIfNull(heading);

        this.Classes.Add("titled-container");
        this.Heading = heading;
        AhControls.Add(this.Controls, this.Heading, content);
    }

    /// <summary>
    /// Gets the heading for the current container.
    /// </summary>
    public TitledContainerHeading Heading { get; }
}
