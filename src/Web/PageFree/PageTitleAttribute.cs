namespace Privobex.Web.PageFree;

/// <summary>
/// Attribute for class that gives a title to a PageFree_Handler class.
/// Used when displaying all URLs in a PageFree application for the user to navigate
/// Ex: "show all pages with no parameters"
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
public class PageTitleAttribute(string title) : Attribute
{
    /// <summary>
    /// Gets the title who should be displayed for the PageFree handler url
    /// </summary>
    public virtual string Title { get; } = title;
}
