namespace Privobex.Web.PageFree;

/// <summary>
/// Attribute for marking a PageFree handler class as suitable for display in a modal dialog.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
public sealed class ModalPageAttribute : Attribute
{
    /// <summary>
    /// Sizes are in pixels, and 0 means not set, since an int property can't be left null. A value
    /// of 0 therefore can't ask for a zero size.
    /// </summary>
    public ModalPageAttribute() { }

    /// <summary>
    /// Gets or sets the default modal width in pixels. If not specified
    /// the verticel size of the inner content will be used.
    /// </summary>
    public int Width { get; set; }

    /// <summary>
    /// Gets or sets the default modal height in pixels. If not specified
    /// the verticel size of the inner content will be used.
    /// </summary>
    public int Height { get; set; }

    /// <summary>
    /// Gets or sets the default minimum modal width in pixels. If not specified
    /// the width will be determined by the Width property.
    /// </summary>
    public int MinimumWidth { get; set; }

    /// <summary>
    /// Gets or sets the default minimum modal height in pixels. If not specified
    /// the height will be determined by the Height property.
    /// </summary>
    public int MinimumHeight { get; set; }

    /// <summary>
    /// Gets or sets a value indicating if the default modal title bar will be removed.
    /// </summary>
    public bool RemoveTitle { get; set; }
}
