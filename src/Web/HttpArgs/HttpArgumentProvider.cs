/*
 * Maps handler properties marked with HttpArgumentAttribute to values from the request, and builds
 * URLs from the same arguments. For each handler type, one HttpArgumentPage is built on first use
 * and cached in PageTypes. It gathers the attributed properties across the inheritance chain,
 * compiles a setter for each, and takes its base URL from the type's URL attribute.
 * InitializeArguments has each argument's attribute decode its value and assigns it to the
 * handler. The BuildUrl overloads start a PageFreeUrlBuilder at that base URL and have each named
 * argument's attribute encode its value into it.
 */
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Reflection;
using Privobex.Web.Handlers;
using Privobex.Web.PageFree;

namespace Privobex.Web.HttpArgs;

public static class HttpArgumentProvider
{
    public static void InitializeArguments(IHttpAsyncHandler handler, AhHttpContext context)
    {
        ArgumentNullException.ThrowIfNull(handler);
        ArgumentNullException.ThrowIfNull(context);

        // The cache is keyed by the runtime type of the handler, so a derived handler gets its own
        // page that includes its base classes' arguments.
        PageTypes.GetOrAdd(handler.GetType(), AddPage).InitializeArguments(handler, context);
    }

    public static string BuildUrl<TPage>()
        where TPage : IHttpAsyncHandler, new()
    {
        return GetPage<TPage>().CanonicalUrl;
    }
    public static string BuildUrl<TPage>(KeyValuePair<string, object?> arg)
        where TPage : IHttpAsyncHandler, new() 
    {
        return GetPage<TPage>().BuildUrl(arg);
    }
    public static string BuildUrl<TPage>(KeyValuePair<string, object?> arg1, KeyValuePair<string, object?> arg2)
        where TPage : IHttpAsyncHandler, new()
    {
        return GetPage<TPage>().BuildUrl(arg1, arg2);
    }
    public static string BuildUrl<TPage>(KeyValuePair<string, object?> arg1, KeyValuePair<string, object?> arg2, KeyValuePair<string, object?> arg3)
        where TPage : IHttpAsyncHandler, new()
    {
        return GetPage<TPage>().BuildUrl(arg1, arg2, arg3);
    }
    public static string BuildUrl<TPage>(KeyValuePair<string, object?> arg1, KeyValuePair<string, object?> arg2, KeyValuePair<string, object?> arg3, KeyValuePair<string, object?> arg4)
        where TPage : IHttpAsyncHandler, new()
    {
        return GetPage<TPage>().BuildUrl(arg1, arg2, arg3, arg4);
    }
    /// <summary>
    /// Any number of arguments goes through the same per-argument encoding as the fixed-count
    /// overloads; an empty array returns the canonical URL unchanged.
    /// </summary>
    public static string BuildUrl<TPage>(params KeyValuePair<string, object?>[] arguments)
        where TPage : IHttpAsyncHandler, new()
    {
        return GetPage<TPage>().BuildUrl(arguments);
    }

    private static HttpArgumentPage GetPage<TPage>()
        where TPage : IHttpAsyncHandler, new()
    {
        return PageTypes.GetOrAdd(typeof(TPage), AddPage);
    }

    public static IEnumerable<HttpArgumentInfo> GetArguments(Type handlerType)
    {
        foreach (var kvp in GetAllProperties(handlerType))
            yield return new HttpArgumentInfo(kvp.Key, kvp.Value);
    }

    /// <summary>
    /// Walks from the given type up to, but not including, object. A public property inherited by a
    /// derived type is found again at its declaring level; the comparer makes both hits one entry.
    /// Private properties of base types are only returned when their own level is scanned.
    /// </summary>
    private static Dictionary<PropertyInfo, HttpArgumentAttribute> GetAllProperties(Type type)
    {
        var cache = new Dictionary<PropertyInfo, HttpArgumentAttribute>(new PropertyInfoComparer());

        while (type != typeof(object) && type != null)
        {
            var properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            foreach (var p in properties)
            {
                var attr = p.GetCustomAttribute<HttpArgumentAttribute>();
                if (attr != null)
                {
                    cache[p] = attr;
                }
            }

            type = type.BaseType!;
        }

        return cache;
    }

    private sealed class PropertyInfoComparer : IEqualityComparer<PropertyInfo>
    {
        public PropertyInfoComparer()
        {
        }

        public bool Equals(PropertyInfo? x, PropertyInfo? y)
        {
            if (x == null)
                return y == null;

            if (y == null)
                return false;

            // Two PropertyInfo objects for the same property can come from scanning different
            // types in the chain. Declaring type plus name is what identifies the property here.
            return x.DeclaringType == y.DeclaringType && x.Name == y.Name;
        }

        public int GetHashCode(PropertyInfo obj)
        {
            if (obj == null)
                return 0;

            // The hash uses only the name. That stays consistent with Equals, because equal
            // properties always share a name.
            return obj.Name.GetHashCode();
        }
    }

    private static readonly ConcurrentDictionary<Type, HttpArgumentPage> PageTypes = [];

    /// <summary>
    /// Kept in a static field so GetOrAdd receives the same delegate on every call. Under a race,
    /// ConcurrentDictionary may run it more than once, but only one page is stored.
    /// </summary>
    private static readonly Func<Type, HttpArgumentPage> AddPage = t => new HttpArgumentPage(t);

    private sealed class HttpArgumentPage
    {
        private readonly Dictionary<string, Argument> argBuilders = new(StringComparer.OrdinalIgnoreCase);

        public HttpArgumentPage(Type handlerType)
        {
            // CanonicalUrlAttribute takes precedence over RegexUrlAttribute. With neither
            // attribute, CanonicalUrl stays null.
            var attr = handlerType.GetCustomAttribute<CanonicalUrlAttribute>();
            if (attr != null)
                CanonicalUrl = attr.CanonicalUrl;
            else
            {
                var regexAttr = handlerType.GetCustomAttribute<RegexUrlAttribute>();
                if (regexAttr != null)
                    CanonicalUrl = regexAttr.RootUrl;
            }

            // Names are matched case-insensitively, so "Id" and "id" form one group, and only the
            // first property in that group is bound. This assignment replaces the dictionary
            // created by the field initializer.
            this.argBuilders = HttpArgumentProvider.GetArguments(handlerType)
                .GroupBy(a => a.Name, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => string.Intern(g.Key), g => new Argument(g.First()), StringComparer.OrdinalIgnoreCase);
        }

        public string CanonicalUrl { get; private set; }

        public string BuildUrl(KeyValuePair<string, object?> arg)
        {
            var builder = new PageFreeUrlBuilder(this.CanonicalUrl);

            EncodeArgument(arg, builder);

            return builder.ToString();
        }
        public string BuildUrl(KeyValuePair<string, object?> arg1, KeyValuePair<string, object?> arg2)
        {
            var builder = new PageFreeUrlBuilder(this.CanonicalUrl);

            EncodeArgument(arg1, builder);
            EncodeArgument(arg2, builder);

            return builder.ToString();
        }
        public string BuildUrl(KeyValuePair<string, object?> arg1, KeyValuePair<string, object?> arg2, KeyValuePair<string, object?> arg3)
        {
            var builder = new PageFreeUrlBuilder(this.CanonicalUrl);

            EncodeArgument(arg1, builder);
            EncodeArgument(arg2, builder);
            EncodeArgument(arg3, builder);

            return builder.ToString();
        }
        public string BuildUrl(KeyValuePair<string, object?> arg1, KeyValuePair<string, object?> arg2, KeyValuePair<string, object?> arg3, KeyValuePair<string, object?> arg4)
        {
            var builder = new PageFreeUrlBuilder(this.CanonicalUrl);

            EncodeArgument(arg1, builder);
            EncodeArgument(arg2, builder);
            EncodeArgument(arg3, builder);
            EncodeArgument(arg4, builder);

            return builder.ToString();
        }
        public string BuildUrl(KeyValuePair<string, object?>[] args)
        {
            var builder = new PageFreeUrlBuilder(this.CanonicalUrl);

            foreach (var arg in args)
                EncodeArgument(arg, builder);

            return builder.ToString();
        }

        public void InitializeArguments(IHttpAsyncHandler handler, AhHttpContext context)
        {
            foreach (var arg in this.argBuilders)
            {
                var value = arg.Value.Attribute.Decode(arg.Key, arg.Value.ArgumentType, context);
                // A null decode leaves the property at whatever value the handler already holds. A
                // required argument that is missing throws inside Decode instead.
                if (value != null)
                    arg.Value.SetValue(handler, value);
            }
        }

        private void EncodeArgument(KeyValuePair<string, object?> arg, PageFreeUrlBuilder urlBuilder)
        {
            // An argument name the handler does not declare throws HttpArgumentException instead
            // of being silently dropped from the URL.
            var builder = this.argBuilders.GetValueOrDefault(arg.Key)
                ?? throw new HttpArgumentException(arg.Key, "Invalid argument.");

            builder.Attribute.Encode(arg.Key, arg.Value, urlBuilder);
        }

        private sealed class Argument
        {
            public Argument(HttpArgumentInfo arg)
            {
                this.Attribute = arg.Attribute;

                // Builds and compiles (o, val) => ((DeclaringType)o).Property = (ArgumentType)val
                // once per property. This avoids reflection on every request. A null val for a
                // value-type argument would fail the unboxing conversion, which
                // InitializeArguments avoids by skipping nulls.
                var param1 = Expression.Parameter(typeof(object), "o");
                var param2 = Expression.Parameter(typeof(object), "val");
                this.SetValue = Expression.Lambda<Action<object, object?>>(
                    Expression.Assign(
                        Expression.Property(
                            Expression.Convert(param1, arg.Property.DeclaringType!),
                            arg.Property
                        ),
                        Expression.Convert(param2, arg.ArgumentType)
                    ),
                    param1,
                    param2
                ).Compile();
                this.ArgumentType = arg.ArgumentType;
            }

            public HttpArgumentAttribute Attribute { get; }
            public Action<object, object?> SetValue { get; }
            public Type ArgumentType { get; }
        }
    }
}
