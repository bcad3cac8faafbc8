using Privobex.Web.Handlers;

namespace Privobex.Web.Controls;

/// <summary>
/// A link that posts an action to its handler's URL.
/// </summary>
public interface IActionPoster
{
    ActionHandlerDirective ActionHandler { get; }
    bool RefreshOnClose { get; }
    string RedirectToOnClose { get; }
    string ConfirmationMessage { get; }
    PartialRenderDirective UpdateOnClose { get; }
}
