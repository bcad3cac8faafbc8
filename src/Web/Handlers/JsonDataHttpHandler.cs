/*
 * Turns a reflected method into an HTTP handler: methods returning Task or Task<T> get
 * AsyncHandler, all others SyncHandler. Both optionally check the anti-CSRF token, create a fresh
 * instance of the declaring type for instance methods, and bind parameters by case-insensitive
 * name from form fields, then query string values. Text values are converted to parameter types,
 * the method is invoked, and any non-void result is written as JSON, gzip-compressed when the
 * client accepts gzip. Requests whose content type is exactly application/json are refused with
 * NotSupportedException.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Privobex.Licensing;
using Privobex.Web.PageFree;
using Privobex.Web.Security;

#nullable enable

namespace Privobex.Web.Handlers;

internal static class JsonDataHttpHandler
{
    public static IHttpAsyncHandler GetHandler(MethodInfo method, bool validateAntiCsrfToken)
    {
        // Task and every Task<T> are treated as async, so the task is awaited and its result
        // written.
        if (typeof(Task).IsAssignableFrom(method.ReturnType))
            return new AsyncHandler(method, validateAntiCsrfToken);
        else
            return new SyncHandler(method, validateAntiCsrfToken);
    }
    private sealed class SyncHandler : IHttpHandler, IHttpAsyncHandler, ILicenseable, IAuthenticationRequired, IDelegatingHttpHandler
    {
        private readonly MethodInfo method;
        private readonly bool validateAntiCsrfToken;

        public SyncHandler(MethodInfo method, bool validateAntiCsrfToken)
        {
            this.method = method ?? throw new ArgumentNullException(nameof(method));
            this.validateAntiCsrfToken = validateAntiCsrfToken;
        }

        /// <summary>
        /// A LicenseNotRequired attribute on either the method or its declaring type removes the
        /// license requirement; the authentication property follows the same rule.
        /// </summary>
        public bool LicenseRequired => 
            (this.method.GetCustomAttribute<LicenseNotRequiredAttribute>() ?? this.method.DeclaringType.GetCustomAttribute<LicenseNotRequiredAttribute>()) == null;

        public bool AuthenticationRequired => 
            (this.method.GetCustomAttribute<AuthenticationNotRequiredAttribute>() ?? this.method.DeclaringType.GetCustomAttribute<AuthenticationNotRequiredAttribute>()) == null;

        MethodInfo IDelegatingHttpHandler.Method => this.method;

        void IHttpHandler.ProcessRequest(AhHttpContext context)
        {
            if (this.validateAntiCsrfToken)
                AntiCsrfContext.Validate(context);

            object? instance = null;
            // Activator.CreateInstance needs a parameterless constructor, and a new instance is
            // made for every request.
            if (!this.method.IsStatic)
                instance = Activator.CreateInstance(this.method.DeclaringType);

            var parameters = this.method.GetParameters();
            // The comparison is exact, so a value such as "application/json; charset=utf-8" goes
            // down the form/query path.
            if (context.Request.ContentType == "application/json")
            {
                throw new NotSupportedException();
            }
            else
            {
                // Each parameter, in declaration order, gets the first extracted pair with a
                // matching name; form pairs come first, so a form field beats a query value.
                // Unmatched parameters get ParameterInfo.DefaultValue. For Get(int id, string name
                // = "x") and ?ID=5 the arguments are [5, "x"].
                var arguments = (from p in parameters
                                 select new
                                 {
                                     p.Name,
                                     p.ParameterType,
                                     p.DefaultValue
                                 }
                          ).GroupJoin(
                                JsonDataHttpHandler.ExtractArguments(context.Request),
                                p => p.Name,
                                a => a.Key,
                                (p, a) =>
                                {
                                    if (!a.Any())
                                        return p.DefaultValue;

                                    return ConvertText(a.First().Value, p.ParameterType);
                                },
                                StringComparer.OrdinalIgnoreCase
                              ).ToArray();

                var result = this.method.Invoke(instance, arguments);
                // Void methods write nothing, leaving the response as it stands.
                if (method.ReturnType != typeof(void))
                {
                    context.Response.Clear();
                    context.Response.ClearHeaders();
                    context.Response.ClearContent();
                    context.Response.ContentEncoding = Encoding.UTF8;
                    context.Response.ContentType = "application/json";
                    
                    // A plain substring test on Accept-Encoding, so any header value containing
                    // "gzip" turns on compression.
                    var acceptGzip = (context.Request.Headers["Accept-Encoding"] ?? string.Empty).Contains("gzip", StringComparison.OrdinalIgnoreCase);
                    if (acceptGzip)
                    {
                        context.Response.AppendHeader("Content-Encoding", "gzip");
                        // Disposing the GZipStream writes the gzip trailer; without it the client
                        // would receive a truncated stream.
                        using (var gzstream = new GZipStream(context.Response.OutputStream, CompressionLevel.Fastest))
                            JsonSerializer.Serialize(gzstream, result);
                    }
                    else
                    {
                        JsonSerializer.Serialize(context.Response.OutputStream, result);
                    }
                }
            }
        }
    }
    private sealed class AsyncHandler : IHttpAsyncHandler, ILicenseable, IAuthenticationRequired, IDelegatingHttpHandler
    {
        private readonly MethodInfo method;
        private readonly bool validateAntiCsrfToken;

        public AsyncHandler(MethodInfo method, bool validateAntiCsrfToken)
        {
            this.method = method ?? throw new ArgumentNullException(nameof(method));
            this.validateAntiCsrfToken = validateAntiCsrfToken;
        }

        public bool LicenseRequired => 
            (this.method.GetCustomAttribute<LicenseNotRequiredAttribute>() ?? this.method.DeclaringType.GetCustomAttribute<LicenseNotRequiredAttribute>()) == null;

        public bool AuthenticationRequired => 
            (this.method.GetCustomAttribute<AuthenticationNotRequiredAttribute>() ?? this.method.DeclaringType.GetCustomAttribute<AuthenticationNotRequiredAttribute>()) == null;

        MethodInfo IDelegatingHttpHandler.Method => this.method;

        public async Task ProcessRequestAsync(AhHttpContext context)
        {
            if (this.validateAntiCsrfToken)
                AntiCsrfContext.Validate(context);

            object? instance = null;
            if (!this.method.IsStatic)
                instance = Activator.CreateInstance(this.method.DeclaringType);

            var parameters = this.method.GetParameters();
            if (context.Request.ContentType == "application/json")
            {
                throw new NotSupportedException();
            }
            else
            {
                var arguments = (from p in parameters
                                 select new
                                 {
                                     p.Name,
                                     p.ParameterType,
                                     p.DefaultValue
                                 }
                          ).GroupJoin(
                                JsonDataHttpHandler.ExtractArguments(context.Request),
                                p => p.Name,
                                a => a.Key,
                                (p, a) =>
                                {
                                    if (!a.Any())
                                        return p.DefaultValue;

                                    return ConvertText(a.First().Value, p.ParameterType);
                                },
                                StringComparer.OrdinalIgnoreCase
                              ).ToArray();

                // Stays null for plain Task, and the null result is not serialized.
                object? result = null;

                // Anything other than plain Task is a Task<T>, whose Result is read once it is
                // awaited.
                if (method.ReturnType != typeof(Task))
                {
                    // Awaiting the returned task rethrows any exception thrown inside the method.
                    var task = (Task)this.method.Invoke(instance, arguments)!;
                    await task;
                    // T is only known at run time, so Result is read through reflection after the
                    // await has completed the task.
                    result = method.ReturnType.GetProperty(nameof(Task<object>.Result))!.GetValue(task);
                }
                else
                    await (Task)this.method.Invoke(instance, arguments)!;

                if (method.ReturnType != typeof(Task))
                {
                    context.Response.Clear();
                    context.Response.ClearHeaders();
                    context.Response.ClearContent();
                    context.Response.ContentEncoding = TalroVel.UTF8Encoding;
                    context.Response.ContentType = "application/json";

                    var acceptGzip = (context.Request.Headers["Accept-Encoding"] ?? string.Empty).Contains("gzip", StringComparison.OrdinalIgnoreCase);
                    if (acceptGzip)
                    {
                        context.Response.AppendHeader("Content-Encoding", "gzip");
                        using (var gzstream = new GZipStream(context.Response.OutputStream, CompressionLevel.Fastest))
                            JsonSerializer.Serialize(gzstream, result);
                    }
                    else
                    {
                        JsonSerializer.Serialize(context.Response.OutputStream, result);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Yields form pairs before query pairs, which gives form values priority in the parameter
    /// join; keys may be null.
    /// </summary>
    private static IEnumerable<KeyValuePair<string?, string?>> ExtractArguments(AhHttpRequest request)
    {
        var fromForm = from k in request.Form.AllKeys
                       select new KeyValuePair<string?, string?>(k, request.Form[k]);

        var fromQuery = from k in request.QueryString.AllKeys
                        select new KeyValuePair<string?, string?>(k, request.QueryString[k]);

        return fromForm.Concat(fromQuery);
    }

    /// <summary>
    /// Returns null and strings shorter than 2 unchanged and maps the literal text null to null. A
    /// string wrapped in double quotes loses the quotes, and each backslash escape is replaced: n
    /// and r become newline and carriage return, and for other characters the ?? fallback keeps the
    /// escaped character itself, so "a\"b" becomes a"b.
    /// </summary>
    private static string? UnescapeText(string? text)
    {
        if (text == null || text.Length < 2)
            return text;

        if (text == "null")
            return null;

        if (text[0] == '"' && text[text.Length - 1] == '"')
        {
            var trimmedString = text.Substring(1, text.Length - 2);
            return StringEscapeRegex.Value.Replace(trimmedString, m => AH.Switch<string, string>(m.Groups[1].Value)
                .Case("n", "\n")
                .Case("r", "\r")
                .Default(null)
                .End() ?? m.Groups[1].Value);
        }

        return text;
    }
    /// <summary>
    /// String parameters receive the text as is, even when empty. For other types, null or empty
    /// text gives null, and Nullable&lt;T&gt; is unwrapped, so "5" for int? yields the int 5.
    /// Convert.ChangeType uses the current culture and throws on text it cannot parse.
    /// </summary>
    private static object? ConvertText(string? text, Type type)
    {
        if (type == typeof(string))
            return text;

        if (string.IsNullOrEmpty(text))
            return null;

        var underlyingType = Nullable.GetUnderlyingType(type) ?? type;
        return Convert.ChangeType(text, underlyingType);
    }

    /// <summary>
    /// Matches a backslash plus any single character other than newline, captured as group 1; the
    /// regex is built and compiled on first use.
    /// </summary>
    private static readonly Lazy<Regex> StringEscapeRegex = new(
        () => new Regex("\\\\(?<1>.)", RegexOptions.ExplicitCapture | RegexOptions.Compiled)
    );
}
