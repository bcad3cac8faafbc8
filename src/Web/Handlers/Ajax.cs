using System.Runtime.CompilerServices;
using System.Reflection;

namespace Privobex.Web.Handlers;

/// <summary>
/// Builds URLs of the form /{BaseUrl}/{assembly}/{type}/{method}, which DynamicDelegateHandler
/// parses back in the same order.
/// </summary>
public static class Ajax
{
    /// <summary>
    /// Shared with DynamicDelegateHandler as the first path segment; changing it changes every
    /// generated URL and what IsDelegated matches.
    /// </summary>
    internal const string BaseUrl = "0x44";

    /// <summary>
    /// Gets a URL for an Ajax method by specifying a delegate pointing to a method using the AjaxMethod attribute.
    /// </summary>
    /// <param name="d">Delegate for an Ajax method.</param>
    /// <returns>URL pointing to Ajax method using method and containing type info.</returns>
    public static string GetUrl(Action<AhHttpContext> d) => GetUrl((Delegate)d);
    /// <summary>
    /// Gets a URL for an Ajax method by specifying a delegate pointing to a method using the AjaxMethod attribute.
    /// </summary>
    /// <param name="d">Delegate for an Ajax method.</param>
    /// <returns>URL pointing to Ajax method using method and containing type info.</returns>
    public static string GetUrl(Func<AhHttpContext, Task> d) => GetUrl((Delegate)d);
    /// <summary>
    /// Resolves the target from the delegate's MethodInfo, so any bound target instance is dropped.
    /// </summary>
    public static string GetUrl(Delegate d)
    {
        ArgumentNullException.ThrowIfNull(d);

        return GetUrl(d.Method);
    }
    /// <summary>
    /// Gets a URL for an Ajax method.
    /// </summary>
    /// <param name="method">MethodInfo for the method to call as an Ajax method.</param>
    /// <returns>URL pointing to Ajax method.</returns>
    public static string GetUrl(MethodInfo method)
    {
        ArgumentNullException.ThrowIfNull(method);

        // The same rules are checked again when the URL is resolved, so a URL built here can be
        // called back.
        if (!IsActuallyStaticMethod(method))
            throw new ArgumentException(method.Name + " is not a static method.");
        if (!method.IsDefined(typeof(AjaxMethodAttribute)))
            throw new ArgumentException(method.Name + " does not have an AjaxMethod attribute.");
        if (method.DeclaringType == null)
            throw new ArgumentException("Method does not have a declaring type.");

        string type;
        // Generic types are written as definition name then argument names joined by ':', e.g.
        // "N.Box`1:System.Int32"; the resolver splits on ':' to rebuild the type.
        if (method.DeclaringType.IsGenericType)
            type = method.DeclaringType.GetGenericTypeDefinition().FullName + ":" + string.Join(":", method.DeclaringType.GetGenericArguments().Select(t => t.FullName));
        else
            type = method.DeclaringType.FullName;

        const char UnixSlash = '/';

        const char Separator = UnixSlash;

        // Each part is escaped so '/' or ':' inside a name cannot add path segments before the
        // resolver splits on '/'.
        return UnixSlash + string.Join(Separator,
            [BaseUrl, Uri.EscapeDataString(method.DeclaringType.Assembly.GetName().Name), Uri.EscapeDataString(type), Uri.EscapeDataString(method.Name)]);
    }
    /// <summary>
    /// Also accepts an instance method whose type derives directly from object and has no instance
    /// fields or properties, since a fresh instance carries no state.
    /// </summary>
    internal static bool IsActuallyStaticMethod(MethodInfo method)
    {
        if (method.IsStatic)
            return true;

        var type = method.DeclaringType;
        // A null declaring type also fails here, so later lines can use type without a null check.
        if (type?.BaseType != typeof(object))
            return false;

        if (type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Length != 0)
            return false;

        if (type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Length != 0)
            return false;

        return true;
    }
}
