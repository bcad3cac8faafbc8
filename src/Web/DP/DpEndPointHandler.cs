/*
 * Maps HTTP requests onto public static methods of static classes (sealed and abstract in
 * reflection) marked with DpEndPointAttribute in one assembly. The chosen method and its parsed
 * arguments are wrapped in a handler that writes the return value as JSON. GetHttpHandler sends
 * URLs under the internal prefix to a lookup by type full name and method name, with arguments
 * taken from the query string or form. Every other URL walks the public route tree built from
 * ApiNamespaceAttribute and ApiMethodAttribute. Type and route tables are built from reflection on
 * first use and then shared by all requests, and a null result means no end point matched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web;
using Privobex.Web.Handlers;
using static Privobex.TalroVel.Util;

namespace Privobex.Web.DP
{
    public class DpEndPointHandler : Handler
    {
        private readonly Assembly assembly;
        /// <summary>
        /// Maps each end point type's full name to the type, built on the first internal request.
        /// </summary>
        private readonly Lazy<Dictionary<string, Type>> internalEndpoints;
        private readonly Lazy<PublicEndpointInfo[]> publicEndpoints;
        /// <summary>
        /// Root namespace prefixes, computed at construction so that a URL outside all of them is
        /// rejected without building the lazy route tree; for example, an ApiNamespace Url of
        /// "api/v1/" becomes "/api/v1/".
        /// </summary>
        private readonly string[] rootPublicEndpoints;

        public DpEndPointHandler(Assembly assembly)
        {
            if (assembly == null)
                throw new ArgumentNullException("assembly");

            this.assembly = assembly;
            // With Lazy's default thread-safety mode each factory runs once, even when the first
            // requests arrive concurrently.
            this.internalEndpoints = new Lazy<Dictionary<string, Type>>(this.GetInternalEndpoints);
            this.publicEndpoints = new Lazy<PublicEndpointInfo[]>(this.GetPublicEndpoints);

            this.rootPublicEndpoints = (
                from t in this.assembly.DefinedTypes
                where t.IsSealed && t.IsAbstract && t.IsDefined(typeof(DpEndPointAttribute))
                from a in t.GetCustomAttributes<ApiNamespaceAttribute>()
                where a.RelativeTo == null
                select "/" + a.Url.Trim('/') + "/"
            ).ToArray();
        }

        /// <summary>
        /// Builds the URL that GetInternalHandler resolves back to this method: method Run on type
        /// A.B gives "/0x56/A.B/Run", with both names escaped so that characters such as '+' in a
        /// nested type's name survive.
        /// </summary>
        public static string GetInternalMethodUrl(MethodInfo method)
        {
            if (method == null)
                throw new ArgumentNullException("method");

            if (!method.DeclaringType.IsDefined(typeof(DpEndPointAttribute)))
                throw new ArgumentException(method.DeclaringType.FullName + " does not have a DpEndPointAttribute.");

            return "/0x56/" + Uri.EscapeDataString(method.DeclaringType.FullName) + "/" + Uri.EscapeDataString(method.Name);
        }

        public override IHttpAsyncHandler GetHttpHandler(GetHandlerParams args)
        {
            // The prefix test uses args.Url, while GetInternalHandler reads the path again from
            // the request itself.
            if (args.Url.StartsWith("/0x56/"))
            {
                return this.GetInternalHandler(args.Context);
            }
            else
            {
                return this.GetPublicHandler(args.Context, args.Url);
            }
        }

        private InnerDpEndpointHandler GetInternalHandler(AhHttpContext context)
        {
            // The split yields at most two parts, so everything after the first slash is the
            // method name: "A.B/Run/x" gives type "A.B" and method "Run/x", which matches no
            // method and returns null.
            string[] urlParts = context.Request.Url.AbsolutePath.Substring("/0x56/".Length).Split(new[] { '/' }, 2);
            if (urlParts.Length != 2 || string.IsNullOrEmpty(urlParts[0]) || string.IsNullOrEmpty(urlParts[1]))
                return null;

            var endpointType = this.internalEndpoints.Value.GetValueOrDefault(Uri.UnescapeDataString(urlParts[0]));
            if (endpointType == null)
                return null;

            // Only a single public static method of that name is an end point; an inherited instance
            // method or an overloaded name is not found.
            var methods = endpointType.GetMember(Uri.UnescapeDataString(urlParts[1]), MemberTypes.Method, BindingFlags.Public | BindingFlags.Static);
            var method = methods.Length == 1 ? (MethodInfo)methods[0] : null;
            if (method == null)
                return null;

            var parameters = method.GetParameters();
            var args = new List<object>(parameters.Length);

            foreach (var p in parameters)
            {
                // A query-string value takes precedence over a form field of the same name. Only
                // an absent value is null; an empty string still reaches ParseArgument, which
                // returns it unchanged for a string parameter and throws for types such as int,
                // giving a 400.
                var argValue = context.Request.QueryString[p.Name] ?? context.Request.Form[p.Name];
                object arg = null;

                if (argValue != null)
                {
                    // Any conversion failure becomes a 400 that carries the converter's message.
                    try { arg = ParseArgument(p.ParameterType, argValue); }
                    catch (Exception ex) { throw new HandlerException(400, "Parameter \"" + p.Name + "\" is invalid: " + ex.Message); }
                }

                // arg can only be null here when no value was sent, so a missing argument takes
                // the parameter's default or fails the request with 400.
                if (arg == null)
                {
                    if (p.HasDefaultValue)
                    {
                        arg = p.DefaultValue;
                    }
                    else
                    {
                        throw new HandlerException(400, "Required parameter \"" + p.Name + "\" is missing.");
                    }
                }

                args.Add(arg);
            }

            return new InnerDpEndpointHandler(method, args.ToArray());
        }

        /// <summary>
        /// Walks the public route tree: first the root end point whose namespace prefixes the URL,
        /// then its methods, then the end points declared relative to it, consuming the matched
        /// segments at each level.
        /// </summary>
        private InnerDpEndpointHandler GetPublicHandler(AhHttpContext context, string url)
        {
            bool found = false;
            foreach (var t in this.rootPublicEndpoints)
            {
                // This is a plain string-prefix test against the root strings; the
                // segment-by-segment comparison follows in IsMatch.
                if (url.StartsWith(t))
                {
                    found = true;
                    break;
                }
            }

            if (!found)
                return null;

            // For "/api/v1/users/5" this gives ["api","v1","users","5"].
            var parsedUrl = url.Trim('/').Split('/');

            PublicEndpointInfo deepestMatch = null;
            // Only the first root whose namespace matches is used; IsMatch strips its segments, so
            // matching ["api","v1","users","5"] against namespace "api/v1" leaves ["users","5"].
            foreach (var a in this.publicEndpoints.Value)
            {
                var remainingUrl = a.IsMatch(parsedUrl);
                if (remainingUrl != null)
                {
                    deepestMatch = a;
                    parsedUrl = remainingUrl;
                    break;
                }
            }

            // A method the enum does not name is no DP end point call, so the request is handed on.
            if (!Enum.TryParse(context.Request.HttpMethod, true, out ApiHttpMethod requestMethod))
                return null;

            // At each level the end point's own routes are tried before descending; IsMatch only
            // succeeds with segments left over, so every pass has at least one segment to match.
            while (deepestMatch != null && parsedUrl.Length > 0)
            {
                var handler = deepestMatch.GetMatchingMethod(parsedUrl, requestMethod);
                if (handler != null)
                    return handler;

                // If no nested end point claims the remaining segments, the walk stops and the
                // request is not handled here.
                bool foundNested = false;
                foreach (var a in deepestMatch.NestedEndpoints)
                {
                    var remainingUrl = a.IsMatch(parsedUrl);
                    if (remainingUrl != null)
                    {
                        deepestMatch = a;
                        parsedUrl = remainingUrl;
                        foundNested = true;
                        break;
                    }
                }

                if (!foundNested)
                    break;
            }

            return null;
        }

        /// <summary>
        /// Nullable parameters are converted to their underlying type, so an int? parameter gets an
        /// int. Strings pass through unchanged, and anything else goes through Convert.ChangeType,
        /// which throws on text it cannot convert.
        /// </summary>
        private static object ParseArgument(Type argumentType, string s)
        {
            var convertType = Nullable.GetUnderlyingType(argumentType) ?? argumentType;
            if (convertType == typeof(string))
                return s;

            return Convert.ChangeType(s, convertType);
        }

        private Dictionary<string, Type> GetInternalEndpoints()
        {
            return (
                from t in this.assembly.DefinedTypes
                where t.IsSealed && t.IsAbstract
                where t.IsDefined(typeof(DpEndPointAttribute))
                select new { t.FullName, Type = t.AsType() }
            ).ToDictionary(t => t.FullName, t => t.Type);
        }

        /// <summary>
        /// Only namespaces without RelativeTo become roots; relative ones are found per parent
        /// through NestedEndpoints.
        /// </summary>
        private PublicEndpointInfo[] GetPublicEndpoints()
        {
            return (
                from t in this.assembly.DefinedTypes
                where t.IsSealed && t.IsAbstract && t.IsDefined(typeof(DpEndPointAttribute))
                from a in t.GetCustomAttributes<ApiNamespaceAttribute>()
                where a.RelativeTo == null
                select new PublicEndpointInfo(t.AsType(), a.Url)
            ).ToArray();
        }

        /// <summary>
        /// One namespace of one end point type: its URL segments, its routed methods and the end
        /// points declared relative to it.
        /// </summary>
        private sealed class PublicEndpointInfo
        {
            private readonly PublicEndpointMethodInfo[] methods;
            private readonly Lazy<PublicEndpointInfo[]> nestedEndpoints;
            private readonly string[] parsedUrl;

            public PublicEndpointInfo(Type endpointType, string rootUrl)
            {
                this.EndpointType = endpointType;

                // Empty segments inside the namespace, as in "a//b", are rejected here, at
                // construction.
                this.parsedUrl = rootUrl.Trim('/').Split('/');

                foreach (var part in this.parsedUrl)
                {
                    if (string.IsNullOrWhiteSpace(part))
                        throw new ArgumentException("Invalid API namespace for class " + endpointType.FullName);
                }

                // Nested end points are found lazily, so the tree is only built as far as requests
                // descend into it.
                this.nestedEndpoints = new Lazy<PublicEndpointInfo[]>(this.GetRelativeEndpoints);

                // A method with several ApiMethod attributes gets one route per attribute;
                // DeclaredOnly leaves out inherited methods.
                this.methods = (
                    from m in endpointType.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly)
                    from a in m.GetCustomAttributes<ApiMethodAttribute>()
                    select new PublicEndpointMethodInfo(m, a.Url, a.Methods)
                ).ToArray();
            }

            public Type EndpointType { get; }

            public PublicEndpointInfo[] NestedEndpoints
            {
                get { return this.nestedEndpoints.Value; }
            }

            public string[] IsMatch(string[] url)
            {
                // A match needs at least one segment beyond the namespace, so a URL equal to the
                // namespace itself returns null.
                if (this.parsedUrl.Length >= url.Length)
                    return null;
                // Segments are compared with ordinal, case-sensitive string equality.
                for (int i = 0; i < this.parsedUrl.Length; i++)
                {
                    if (this.parsedUrl[i] != url[i])
                        return null;
                }

                var remainingUrl = new string[url.Length - this.parsedUrl.Length];
                Array.Copy(url, this.parsedUrl.Length, remainingUrl, 0, remainingUrl.Length);
                return remainingUrl;
            }

            /// <summary>
            /// The first route in the methods array that accepts both the HTTP method and the
            /// segments wins.
            /// </summary>
            public InnerDpEndpointHandler GetMatchingMethod(string[] url, ApiHttpMethod requestMethod)
            {
                foreach (var method in this.methods)
                {
                    var args = method.GetArgumentsIfMatch(url, requestMethod);
                    if (args != null)
                        return new InnerDpEndpointHandler(method.Method, args);
                }

                return null;
            }

            private PublicEndpointInfo[] GetRelativeEndpoints()
            {
                var endpoints = (
                    from t in this.EndpointType.Assembly.DefinedTypes
                    where t.IsSealed && t.IsAbstract && t.IsDefined(typeof(DpEndPointAttribute))
                    from a in t.GetCustomAttributes<ApiNamespaceAttribute>()
                    where a?.RelativeTo == this.EndpointType
                    select new PublicEndpointInfo(t.AsType(), a.Url)
                ).ToArray();

                var list = new List<PublicEndpointInfo>();
                foreach (var endpoint in endpoints)
                {
                    // This runs on first access to NestedEndpoints, so a type declared relative to
                    // itself fails the first request that reaches this level; Lazy then rethrows
                    // the cached exception on later accesses.
                    if (endpoint.EndpointType == this.EndpointType)
                        throw new InvalidOperationException("An endpoint cannot be relative to itself.");

                    list.Add(endpoint);
                }
                return list.ToArray();
            }
        }

        private sealed class PublicEndpointMethodInfo
        {
            /// <summary>
            /// Each entry is either a literal segment (a string) or the position of the parameter
            /// that a "{name}" placeholder fills (a boxed int); "users/{id}" on M(int id) gives
            /// ["users", 0].
            /// </summary>
            private readonly object[] parsedUrl;

            public PublicEndpointMethodInfo(MethodInfo method, string url, ApiHttpMethod requestMethods)
            {
                this.Method = method;
                this.RequestMethods = requestMethods;

                var methodParameters = method.GetParameters();

                var parts = url.Trim('/').Split('/');
                var args = new List<object>(parts.Length);

                foreach (var part in parts)
                {
                    if (string.IsNullOrWhiteSpace(part))
                        throw new ArgumentException("Invalid method url for method " + method.DeclaringType.FullName + "." + method.Name);

                    // A placeholder must name an existing parameter of the method, or construction
                    // throws.
                    if (part.StartsWith("{") && part.EndsWith("}"))
                    {
                        var parameterName = part.Substring(1, part.Length - 2);

                        var parameter = methodParameters.FirstOrDefault(p => p.Name == parameterName);
                        if (parameter == null)
                            throw new ArgumentException("Invalid method url for method " + method.DeclaringType.FullName + "." + method.Name);

                        args.Add(parameter.Position);
                    }
                    else
                    {
                        args.Add(part);
                    }
                }

                this.parsedUrl = args.ToArray();
            }

            public MethodInfo Method { get; }
            public ApiHttpMethod RequestMethods { get; }

            public object[] GetArgumentsIfMatch(string[] url, ApiHttpMethod requestMethod)
            {
                // ApiHttpMethod is tested as flags, so a route declared for several HTTP methods
                // matches any of them.
                if ((this.RequestMethods & requestMethod) == 0)
                    return null;

                // Segment counts must agree exactly, so "users/{id}" does not match "users/5/x".
                if (url.Length != this.parsedUrl.Length)
                    return null;

                var methodParameters = this.Method.GetParameters();
                // The array is sized for every parameter, and a parameter that no placeholder
                // fills is passed as null.
                var args = new object[methodParameters.Length];

                for (int i = 0; i < this.parsedUrl.Length; i++)
                {
                    var part = this.parsedUrl[i] as string;
                    if (part != null)
                    {
                        // Literal segments are compared against the raw, still-escaped URL text,
                        // while placeholder values are unescaped before parsing.
                        if (url[i] != part)
                            return null;
                    }
                    else
                    {
                        var p = methodParameters[(int)this.parsedUrl[i]];
                        try
                        {
                            args[p.Position] = ParseArgument(p.ParameterType, Uri.UnescapeDataString(url[i]));
                        }
                        catch (Exception ex)
                        {
                            // A placeholder value that cannot be converted ends matching with a
                            // 400 instead of trying the next route.
                            throw new HandlerException(400, "Parameter \"" + p.Name + "\" is invalid: " + ex.Message);
                        }
                    }
                }

                return args;
            }
        }

        /// <summary>
        /// Lets routing fail a request with a specific HTTP status and message.
        /// </summary>
        private sealed class HandlerException : HttpException
        {
            public HandlerException(int statusCode, string message)
                : base(statusCode, message)
            {
                this.StatusCode = statusCode;
            }

            public int StatusCode { get; }
        }

        /// <summary>
        /// Holds the resolved method and its argument array; Invoke is given no instance because
        /// both routing paths select only static methods.
        /// </summary>
        private sealed class InnerDpEndpointHandler : IHttpHandler, IDelegatingHttpHandler
        {
            private readonly object[] args;

            public InnerDpEndpointHandler(MethodInfo method, object[] args)
            {
                this.Method = method;
                this.args = args;
            }

            public MethodInfo Method { get; }

            void IHttpHandler.ProcessRequest(AhHttpContext context)
            {
                // MethodInfo.Invoke wraps any exception thrown by the end point in a
                // TargetInvocationException.
                var result = this.Method.Invoke(null, this.args);

                context.Response.ContentType = "application/json";
                JavaScript.WriteJson(context.Response.Output, result);
            }
        }
    }
}
