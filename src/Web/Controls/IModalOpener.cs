namespace Privobex.Web.Controls;

/// <summary>
/// A link that opens its target in a modal dialog.
/// </summary>
public interface IModalOpener
{
    int ModalWidth { get; }
    int ModalHeight { get; }
    bool Resizable { get; }
    bool RefreshOnClose { get; }
    string RedirectToOnClose { get; }
    PartialRenderDirective UpdateOnClose { get; }
}
