using Microsoft.Extensions.DependencyInjection;
using Privobex.Web.Handlers;

namespace Privobex.Web.PageFree;

/// <summary>
/// Creates handlers with the request's services, passing the handler arguments to the constructor.
/// </summary>
public static class ActivatorUtilitiesEx
{
    public static T CreateInstance<T>(GetHandlerParams args, params object[] parameters)
    {
        ArgumentNullException.ThrowIfNull(args);
        return ActivatorUtilities.CreateInstance<T>(args.Context.NativeContext.RequestServices, [args, .. parameters]);
    }
}
