namespace Privobex.Web.Handlers;

/// <summary>
/// The URL an action is posted to, and the arguments posted with it.
/// </summary>
public sealed class ActionHandlerDirective(string actionUrl, object? arguments = null)
{
    public string ActionUrl { get; } = actionUrl ?? throw new ArgumentNullException(nameof(actionUrl));
    public object? Arguments { get; } = arguments;
}
