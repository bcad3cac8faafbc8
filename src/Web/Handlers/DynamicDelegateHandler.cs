/*
 * Turns URLs built by Ajax.GetUrl back into a handler. A single shared instance checks the prefix,
 * unescapes the assembly, type and method segments, and checks the assembly against
 * DynamicHttpHandling's allow-list. It then loads the assembly and rebuilds the type. The method
 * must pass Ajax.IsActuallyStaticMethod and carry AjaxMethodAttribute, and its signature then
 * picks a plain, async or JSON data handler.
 */
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Privobex.Web.Handlers;

internal sealed class DynamicDelegateHandler : Handler
{
    internal static readonly DynamicDelegateHandler Instance = new();

    /// <summary>
    /// Includes the trailing slash, so only paths continuing past the prefix segment match.
    /// </summary>
    private const string BaseUrl = "/" + Ajax.BaseUrl + "/";

    private DynamicDelegateHandler()
    {
    }

    public override IHttpAsyncHandler GetHttpHandler(GetHandlerParams args)
    {
        // first check url: must be /0x44/Assembly/Type/Method
        if (!args.Url.StartsWith(BaseUrl))
            return null;

        // Example: "/0x44/MyAsm/My.Ns.Widget/Save/" becomes ["MyAsm", "My.Ns.Widget", "Save"].
        // Segments beyond the third are ignored.
        var parameters = args.Url[BaseUrl.Length..].Trim('/').Split('/');
        if (parameters.Length >= 3)
        {
            var asmName = Uri.UnescapeDataString(parameters[0]);
            // Checked before Assembly.Load, so a name outside a non-empty allow-list is never
            // loaded. Returning null reports the request as unhandled.
            if (!DynamicHttpHandling.IsDelegateHandlingAssembly(asmName))
                return null;

            var typeString = Uri.UnescapeDataString(parameters[1]);
            var methodName = Uri.UnescapeDataString(parameters[2]);

            var asm = Assembly.Load(new AssemblyName(asmName));

            Type type;
            if (typeString.Contains(':')) // generic type
            {
                // Example: "My.Ns.Box`1:My.Ns.Item" closes Box`1 over Item. Every argument is
                // looked up in the same assembly, and a missing one throws.
                var typeParameters = typeString.Split(':');
                var t = asm.GetType(typeParameters[0], true);
                type = t.MakeGenericType(
                    typeParameters.Skip(1).Select((n) => asm.GetType(n, true)).ToArray()
                );
            }
            else
            {
                type = asm.GetType(typeString, true);
            }

            // Instance binding is needed because IsActuallyStaticMethod also accepts instance
            // methods on field- and property-free types. Overloads sharing the name make GetMethod
            // throw.
            var method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            if (method == null || !Ajax.IsActuallyStaticMethod(method))
                throw new InvalidOperationException("Cannot find specified method.");

            var attr = method.GetCustomAttribute<AjaxMethodAttribute>() ?? throw new InvalidOperationException("Invalid delegate URL: " + args.Url);
            var parameterInfo = method.GetParameters();

            if (parameterInfo.Length == 1 && parameterInfo[0].ParameterType == typeof(AhHttpContext))
            {
                if (method.ReturnType == typeof(void))
                {
                    Action<AhHttpContext>? del;
                    // Non-static methods get a fresh instance from the type's parameterless
                    // constructor each time a handler is resolved.
                    if (!method.IsStatic)
                        del = (Action<AhHttpContext>)Delegate.CreateDelegate(typeof(Action<AhHttpContext>), Activator.CreateInstance(type), method);
                    else
                        del = (Action<AhHttpContext>)Delegate.CreateDelegate(typeof(Action<AhHttpContext>), method);
                    return new DelegatingHttpHandler(del);
                }
                else if (method.ReturnType == typeof(Task))
                {
                    Func<AhHttpContext, Task>? del;
                    if (!method.IsStatic)
                        del = (Func<AhHttpContext, Task>)Delegate.CreateDelegate(typeof(Func<AhHttpContext, Task>), Activator.CreateInstance(type), method);
                    else
                        del = (Func<AhHttpContext, Task>)Delegate.CreateDelegate(typeof(Func<AhHttpContext, Task>), method);
                    return new DelegatingAsyncHttpHandler(del);
                }
                else
                {
                    throw new InvalidOperationException("Invalid delegate URL: " + args.Url);
                }
            }
            else
            {
                // Any other signature goes to the JSON handler with the attribute's CSRF setting,
                // which defaults to true.
                return JsonDataHttpHandler.GetHandler(method, attr.ValidateAntiCsrfToken);
            }
        }
        else
        {
            throw new InvalidOperationException("Invalid delegate URL: " + args.Url);
        }
    }

    internal static bool IsDelegated(AhHttpContext ctx) => ctx.Request.Path.StartsWith(BaseUrl);
}
