namespace Privobex.Web.PageFree;

public sealed class CloseModalOptions
{
    /// <summary>
    /// This is a mutable static default for the whole process; changing it only affects options
    /// created afterwards.
    /// </summary>
    public static bool TriggerRefreshDefault = true;

    /// <summary>
    /// true if an AJAX cross-the-framework redirect request should be made to the parent page when the modal is closed; otherwise,
    /// false
    /// </summary>
    public bool TriggerRefresh { get; set; } = TriggerRefreshDefault;
    /// <summary>
    /// URL of the page to redirect the parent when the modal is closed; valid only
    /// when TriggerRefresh is true
    /// </summary>
    public string? RedirectParentUrl { get; set; }
    /// <summary>
    /// JSON-serializable object to pass back to the parent's OnModalClosed event
    /// </summary>
    public object? CloseModalArgs { get; set; }
}
