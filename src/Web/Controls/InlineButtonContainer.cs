/*
 * Renders a span whose class list starts with inline-button-container and can carry a small
 * modifier class.
 */
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls;

/// <summary>
/// Renders a span inside a container that positions it as a button.
/// </summary>
public class InlineButtonContainer : Span
{
    public InlineButtonContainer()
    {
        // Inserted at the front, ahead of any class the base constructor added.
        this.Classes.Insert(0, "inline-button-container");
    }
    public InlineButtonContainer(params object[] content)
        : base(content)
    {
        this.Classes.Insert(0, "inline-button-container");
    }
    public InlineButtonContainer(object content)
        : base(content)
    {
        this.Classes.Insert(0, "inline-button-container");
    }

    public bool Small
    {
        get => this.Class.Contains("small");
        set
        {
            if (value)
                this.Classes.Add("small");
            else
                this.Classes.Remove("small");
        }
    }
}
