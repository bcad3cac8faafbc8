namespace Privobex.Web.Controls;

/// <summary>
/// A control that answers callback requests sent to it by its page.
/// </summary>
public interface ISimpleCallbackHandler
{
    Task ProcessRequestAsync(AhHttpContext context, string eventName, string eventArgument);
}
