using System;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls;

/// <summary>
/// Represents a div with the .border-box css class.
/// </summary>
public class BorderBox : Div
{
    public BorderBox()
    {
        Classes.Add("border-box");
    }

    public BorderBox(object content)
        : base(content)
    {
        Classes.Add("border-box");
    }

    /// <summary>
    /// Each constructor adds the class itself, so every way of building a BorderBox gets the
    /// border-box style.
    /// </summary>
    public BorderBox(params ReadOnlySpan<object> content)
        : base(content)
    {
        Classes.Add("border-box");
    }
}
