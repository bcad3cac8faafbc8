/*
 * Keeps a per-type registry of default-property actions for Element types. When an element is
 * initialized, the registry runs the action registered for its runtime type and for each of its
 * base types, starting with the most basic. Registration copies the dictionary and swaps the copy
 * in under a lock, so readers use a snapshot and take no lock.
 */
namespace Privobex.Web.Controls;

[Obsolete("No longer used.")]
public static class ControlDefaulter
{
    private static Dictionary<Type, Delegate> initDelegates = new Dictionary<Type, Delegate>();

    public static void InitializeElement(Element element)
    {
        if (element == null)
            throw new ArgumentNullException(nameof(element));

        var cache = initDelegates;

        var type = element.GetType();
        // The stack fills while walking from the concrete type upward, so popping runs a base
        // type's action before a derived type's action on the same element.
        Stack<Delegate> delegates = null;
        while (type != typeof(object) && type != null)
        {
            if (cache.TryGetValue(type, out var del))
            {
                delegates ??= new Stack<Delegate>();
                delegates.Push(del);
            }

            type = type.BaseType;
        }

        if (delegates != null)
        {
            var arr = new object[] { element };
            do
            {
                delegates.Pop().DynamicInvoke(arr);
            } while (delegates.Count > 0);
        }
    }
    public static void SetDefaultProperties<TElement>(Action<TElement> setProperties)
        where TElement : Element
    {
        if (setProperties == null)
            throw new ArgumentNullException(nameof(setProperties));

        lock (UpdateLock)
        {
            var oldCache = initDelegates;
            var newCache = new Dictionary<Type, Delegate>(oldCache);

            var type = typeof(TElement);
            // Registering the same type again replaces its earlier action.
            newCache[type] = setProperties;

            initDelegates = newCache;
        }
    }

    private static readonly object UpdateLock = new();
}
