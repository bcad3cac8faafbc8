/*
 * Runs stored-procedure methods as a JSON API. A request to /api/json/{name} is looked up in a
 * case-insensitive table of method descriptions, which is built once from the subclass's
 * GetNativeApiData. Values from the query string, form fields and an optional JSON body are
 * converted to each parameter's declared type, and a non-null result is written out as JSON. A
 * path that doesn't match the pattern gets an HTML reference page instead. It lists the methods
 * with their arguments, return shape and remarks. The API key must permit native API use before
 * either path runs.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using System.Web;
using Privobex.Data;

namespace Privobex.Web.Handlers.Api;

public abstract partial class JsonApiHandlerBase : ApiKeySecuredHandler
{
    protected const string RootPath = "/api/json";
    /// <summary>
    /// Static, so one table serves every handler derived from this class; it stays null until
    /// MethodLookup is first read.
    /// </summary>
    private static Dictionary<string, NativeApiMethodInfo>? lookupData;
    /// <summary>
    /// The converter makes YNIndicator values inside results serialize as JSON booleans rather than
    /// as objects.
    /// </summary>
    private static readonly JsonSerializerOptions jsonSerializerOptions = new()
    {
        Converters = { new YNIndicatorConverter() }
    };

    protected JsonApiHandlerBase()
    {
    }

    protected abstract NativeApiData GetNativeApiData();
    /// <summary>
    /// Builds the table with GetMethods on first access and returns the cached dictionary
    /// afterwards.
    /// </summary>
    private Dictionary<string, NativeApiMethodInfo> MethodLookup => lookupData ??= this.GetMethods();
    protected override async Task ProcessRequestInternalAsync(AhHttpContext context, LoggedResponseStream output, WrappedApiKey apiKey)
    {
        StandardApiHandler.EnsureMethod(context, "GET", "POST");
        // The key is checked before the path is matched, so the help page also needs a key that
        // allows the native API.
        ValidateKey(apiKey.Key);
        // Group 1 is the single segment after /api/json/, with an optional trailing slash:
        // "/api/json/Foo/" yields "Foo", while "/api/json" or "/api/json/a/b" fail and fall
        // through to the help page.
        var match = UrlRegex().Match(context.Request.Url.AbsolutePath);
        if (!match.Success)
        {
            this.DisplayHelp(context, output);
            return;
        }

        // Unescaping lets percent-encoded names match the table keys.
        string methodName = Uri.UnescapeDataString(match.Groups[1].Value);

        // The table's comparer is case-insensitive, so "getitems" finds "GetItems".
        if (!this.MethodLookup.TryGetValue(methodName, out var method))
            throw new HttpException(404, $"There is no API method named {methodName}");

        // Form values are copied after query values, so a form field replaces a query parameter
        // whose name differs only in case.
        var rawParameters = new Dictionary<string, string?>(StringComparer.OrdinalIgnoreCase);
        foreach (string key in context.Request.QueryString.Keys)
            rawParameters[key] = context.Request.QueryString[key];

        foreach (string key in context.Request.Form.Keys)
            rawParameters[key] = context.Request.Form[key];

        string? apiKeyFromRequest = rawParameters.GetValueOrDefault("API_Key");
        // Removed so the key can never bind to a method parameter of the same name.
        rawParameters.Remove("API_Key");

        var parameters = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
        foreach (var raw in rawParameters)
        {
            // Names the method does not declare are silently ignored.
            var methodParameter = method.Parameters.FirstOrDefault(p => string.Equals(raw.Key, p.Name, StringComparison.OrdinalIgnoreCase));
            if (methodParameter != null)
            {
                try
                {
                    // Stored under the declared parameter name, so a JSON body property handled
                    // below can overwrite it; any conversion error becomes a 400 naming the
                    // parameter.
                    parameters[methodParameter.Name] = CoerceString(methodParameter.Type, raw.Value!);
                }
                catch (Exception ex)
                {
                    throw new HttpException(400, $"Invalid value for \"{methodParameter.Name}\": {ex.Message}");
                }
            }
        }

        // The body is read only when the content type mentions application/json, and it is applied
        // last: "?count=1" with body {"count":2} passes 2.
        if (context.Request.ContentType?.IndexOf("application/json", StringComparison.OrdinalIgnoreCase) > -1)
        {
            using var postDocument = await JsonDocument.ParseAsync(context.Request.InputStream, cancellationToken: context.CancellationToken);
            foreach (var jprop in postDocument.RootElement.EnumerateObject())
            {
                // The key is skipped here as well, matching its removal from query and form
                // values.
                if (string.Equals(jprop.Name, "API_Key", StringComparison.OrdinalIgnoreCase))
                    continue;

                var methodParameter = method.Parameters.FirstOrDefault(p => string.Equals(jprop.Name, p.Name, StringComparison.OrdinalIgnoreCase));
                if (methodParameter != null)
                {
                    try
                    {
                        parameters[methodParameter.Name] = CoerceProperty(methodParameter.Type, jprop.Value);
                    }
                    catch (Exception ex)
                    {
                        throw new HttpException(400, $"Invalid value for \"{methodParameter.Name}\": {ex.Message}");
                    }
                }
            }
        }

        object? result;
        try
        {
            // Only the parameters actually supplied are passed; an ArgumentException from the call
            // is reported to the client as a 400 with its message.
            result = method.Invoke(parameters);
        }
        catch (ArgumentException ex)
        {
            throw new HttpException(400, ex.Message);
        }

        // A null result writes no body and leaves the content type unset.
        if (result != null)
        {
            context.Response.ContentType = "application/json";
            JsonSerializer.Serialize(output, result, jsonSerializerOptions);
        }
    }

    private static void ValidateKey(ApiKey? key)
    {
        // A null key and an AllowNativeApi value of false both end in a 403.
        if (key?.AllowNativeApi != true)
            throw new HttpException(403, "Use of the native API is forbidden with the specified API key.");
    }

    private void DisplayHelp(AhHttpContext context, LoggedResponseStream output)
    {
        // The reference page is excluded from response logging.
        output.SkipLoggingResponse = true;

        context.Response.ContentType = "text/html";

        // leaveOpen keeps the response stream usable after the writer is disposed and flushed.
        using (var tw = new StreamWriter(output, TalroVel.UTF8Encoding, 4096, leaveOpen: true))
        {
            tw.WriteLine("<!DOCTYPE html>");
            using (var writer = new SlimHtmlTextWriter(tw))
            {
                // Methods are listed alphabetically by name.
                var methods = from m in this.MethodLookup.Values
                              orderby m.Name
                              select m;

                writer.WriteStartTag("html");
                writer.WriteStartTag("head");
                WriteElementString(writer, "title", "Native JSON API Reference");
                writer.WriteStartTag("style");
                writer.WriteAttribute("type", "text/css");
                writer.WriteLine(".dataType { color: blue; font-family: Consolas, \"Courier New\"; }");
                writer.WriteLine(".code { font-family: Consolas, \"Courier New\"; }");
                writer.WriteEndTag();
                writer.WriteEndTag();
                writer.WriteStartTag("body");

                WriteElementString(writer, "h1", "Native JSON API Reference");


                foreach (var method in methods)
                {
                    WriteMethodInfo(writer, method);
                    writer.WriteStartTag("br");
                    writer.WriteEndTag();
                }

                writer.WriteEndTag();
                writer.WriteEndTag();
            }
        }
    }
    /// <summary>
    /// Writes one method's section in this order: name heading, description, argument list, return
    /// shape in a pre block, then the remarks if there are any.
    /// </summary>
    private static void WriteMethodInfo(SlimHtmlTextWriter writer, NativeApiMethodInfo apiMethod)
    {
        WriteElementString(writer, "h2", apiMethod.Name);
        WriteElementString(writer, "p", apiMethod.Description);
        writer.WriteStartTag("p");
        WriteElementString(writer, "em", "Arguments:");
        writer.WriteEndTag();
        writer.WriteStartTag("ul");
        var parameters = apiMethod.Parameters;
        if (parameters.Count == 0)
        {
            WriteElementString(writer, "li", "None");
        }
        else
        {
            foreach (var arg in parameters)
            {
                writer.WriteStartTag("li");
                writer.WriteStartTag("span");
                writer.WriteAttribute("class", "code");
                writer.WriteStartTag("span");
                writer.WriteAttribute("class", "dataType");
                writer.WriteEncodedText(arg.FriendlyTypeName);
                writer.WriteEndTag();
                writer.Write(' ');
                writer.WriteEncodedText(arg.Name);
                // Parameters with a default value and out parameters are both marked optional,
                // since a caller need not send them.
                if (arg.HasDefaultValue || arg.IsOut)
                {
                    writer.Write(' ');
                    WriteElementString(writer, "em", "(optional)");
                }
                writer.WriteEndTag();
                writer.WriteEndTag();
            }
        }
        writer.WriteEndTag();
        writer.WriteStartTag("p");
        WriteElementString(writer, "em", "Returns:");
        writer.WriteEndTag();
        writer.WriteStartTag("pre");
        writer.WriteAttribute("class", "code");
        // Row lists the return type's properties, and Table lists those of its first generic
        // argument inside brackets. Set shows each property as an array. OutParameter shows the
        // type of the first out parameter. Any other value writes nothing.
        switch (apiMethod.ReturnType)
        {
            case NativeApiMethodReturnType.Void:
                // FormatDataType returns markup, so it is written raw rather than encoded.
                writer.Write(FormatDataType(typeof(void)));
                break;

            case NativeApiMethodReturnType.Row:
                WriteType(writer, apiMethod.Method!.ReturnType, 0);
                break;

            case NativeApiMethodReturnType.Table:
                writer.WriteLine('[');
                WriteType(writer, apiMethod.Method!.ReturnType.GetGenericArguments()[0], 1);
                writer.WriteLine(']');
                break;

            case NativeApiMethodReturnType.Set:
                WriteMultiType(writer, apiMethod.Method!.ReturnType, 0);
                break;

            case NativeApiMethodReturnType.OutParameter:
                var p = apiMethod.Parameters.FirstOrDefault(p => p.IsOut);
                // With no out parameter the page shows void.
                writer.Write(FormatDataType(p?.Type ?? typeof(void)));
                break;
        }
        writer.WriteEndTag();
        if (!string.IsNullOrWhiteSpace(apiMethod.Remarks))
        {
            writer.WriteStartTag("p");
            WriteElementString(writer, "em", "Remarks:");
            writer.WriteEndTag();
            writer.WriteStartTag("p");
            // Lines starting with a tab are grouped into pre blocks with the tab removed, and
            // other lines are joined with br. isFirst resets at each switch, so no separator opens
            // a run. For example, "Use:\n\tf(1)\n\tf(2)\nDone" gives "Use:", a pre with two lines,
            // then "Done".
            bool isFirst = true;
            bool isPre = false;
            foreach (var line in AH.SplitNewLines(apiMethod.Remarks))
            {
                if (line.StartsWith('\t'))
                {
                    if (!isPre)
                    {
                        writer.Write("<pre class=\"code\">");
                        isPre = true;
                        isFirst = true;
                    }
                    if (!isFirst)
                        writer.Write(Environment.NewLine);

                    // Encoded by hand because writer.Write emits raw text.
                    writer.Write(HttpUtility.HtmlEncode(line[1..]));
                }
                else
                {
                    if (isPre)
                    {
                        writer.Write("</pre>");
                        isPre = false;
                        isFirst = true;
                    }

                    if (!isFirst)
                        writer.Write("<br/>");

                    writer.WriteEncodedText(line);
                }

                isFirst = false;
            }
            if (isPre)
                writer.Write("</pre>");

            writer.WriteEndTag();
        }
    }

    /// <summary>
    /// Turns a query or form string into the target type, with Nullable types unwrapped first.
    /// YNIndicator accepts its own format or a bool string such as "True". byte[] and
    /// VarBinaryInput are read as base64. DateTimeOffset.Parse and Convert.ChangeType use the
    /// current culture.
    /// </summary>
    private static object CoerceString(Type targetType, string value)
    {
        Type underlyingType = Nullable.GetUnderlyingType(targetType) ?? targetType;

        if (underlyingType == typeof(YNIndicator))
        {
            if (YNIndicator.TryParse(value) is YNIndicator yn)
                return yn;
            else if (bool.TryParse(value, out var b))
                return new YNIndicator(b);
            else
                throw new ArgumentException("Value must be Y, N, true, or false.");
        }
        else if (underlyingType == typeof(byte[]))
        {
            return Convert.FromBase64String(value);
        }
        else if (underlyingType == typeof(VarBinaryInput))
        {
            return new VarBinaryInput(Convert.FromBase64String(value));
        }
        else if (underlyingType == typeof(DateTimeOffset))
        {
            return DateTimeOffset.Parse(value);
        }

        // For example, "42" with target int? becomes a boxed 42; an empty or non-numeric string
        // throws, which the caller turns into a 400.
        return Convert.ChangeType(value!, underlyingType);
    }
    /// <summary>
    /// Converts a JSON property the same way as CoerceString, but first handles JSON null, and it
    /// reads booleans and base64 straight from the element.
    /// </summary>
    private static object? CoerceProperty(Type targetType, JsonElement value)
    {
        Type underlyingType = Nullable.GetUnderlyingType(targetType) ?? targetType;

        if (value.ValueKind == JsonValueKind.Null)
        {
            // underlyingType differs from targetType only for Nullable<T>, so null is accepted for
            // int? or string but rejected for int.
            if (underlyingType.IsClass || underlyingType != targetType)
                return null;
            else
                throw new ArgumentException("Value cannot be null.");
        }

        if (underlyingType == typeof(YNIndicator))
        {
            if (value.ValueKind == JsonValueKind.True)
                return new YNIndicator(true);
            else if (value.ValueKind == JsonValueKind.False)
                return new YNIndicator(false);
            else if (value.ValueKind == JsonValueKind.String && YNIndicator.TryParse(value.GetString().AsSpan(), out var yn))
                return yn;
            else
                throw new ArgumentException("Value must be Y, N, true, or false.");
        }
        else if (underlyingType == typeof(byte[]))
        {
            return value.GetBytesFromBase64();
        }
        else if (underlyingType == typeof(VarBinaryInput))
        {
            return new VarBinaryInput(value.GetBytesFromBase64());
        }
        else if (underlyingType == typeof(DateTimeOffset))
        {
            // Requires a JSON string in the ISO 8601 form that System.Text.Json parses.
            return value.GetDateTimeOffset();
        }

        // Falls back to the element's text, so both 5 and "5" become "5" and then, for an int
        // target, 5.
        return Convert.ChangeType(value.ToString()!, underlyingType);
    }

    /// <summary>
    /// Writes a type's public properties as a JSON-like object, one "Name": Type line each,
    /// indented two spaces per level.
    /// </summary>
    private static void WriteType(TextWriter writer, Type type, int tabs)
    {
        WriteTabs(writer, tabs);
        writer.WriteLine('{');

        var props = type.GetProperties();

        foreach (var prop in props)
        {
            WriteTabs(writer, tabs + 1);
            writer.WriteLine($"\"{prop.Name}\": {FormatDataType(prop.PropertyType)}");
        }

        WriteTabs(writer, tabs);
        writer.WriteLine('}');
    }
    /// <summary>
    /// Describes a result made of several tables: each property appears as an array of its element
    /// type, using the first generic argument when the property type is generic.
    /// </summary>
    private static void WriteMultiType(TextWriter writer, Type type, int tabs)
    {
        WriteTabs(writer, tabs);
        writer.WriteLine('{');

        var props = type.GetProperties();

        foreach (var prop in props)
        {
            var propType = prop.PropertyType;
            WriteTabs(writer, tabs + 1);
            writer.WriteLine($"\"{prop.Name}\": [");
            WriteType(writer, propType.IsGenericType ? propType.GetGenericArguments()[0] : propType, tabs + 2);
            WriteTabs(writer, tabs + 1);
            writer.WriteLine(']');
        }

        WriteTabs(writer, tabs);
        writer.WriteLine('}');
    }

    /// <summary>
    /// Unwraps Nullable and shows the short CLR name, so int? displays as Int32.
    /// </summary>
    private static string FormatDataType(Type type) => $"<span class=\"dataType\">{HttpUtility.HtmlEncode((Nullable.GetUnderlyingType(type) ?? type).Name)}</span>";
    private static void WriteElementString(SlimHtmlTextWriter writer, string tagName, string value)
    {
        writer.WriteStartTag(tagName);
        // A null value, such as a missing description, writes an empty element.
        writer.WriteEncodedText(value ?? string.Empty);
        writer.WriteEndTag();
    }
    private static void WriteTabs(TextWriter writer, int count)
    {
        for (int i = 0; i < count; i++)
            writer.Write("  ");
    }

    /// <summary>
    /// Builds the table from the public static, non-obsolete methods on DbOutputs' declaring type,
    /// keeping the first method of each case-insensitive name. Every stored procedure that has a
    /// matching method and is not flagged internal becomes an entry keyed by its
    /// NativeApiMethodInfo.Name. A later entry with the same name replaces an earlier one.
    /// </summary>
    private Dictionary<string, NativeApiMethodInfo> GetMethods()
    {
        var data = this.GetNativeApiData();

        var methods = new Dictionary<string, NativeApiMethodInfo>(StringComparer.OrdinalIgnoreCase);

        var internalMethods = data.DbOutputs.DeclaringType!.GetMethods(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)
            .Where(m => !Attribute.IsDefined(m, typeof(ObsoleteAttribute)))
            .DistinctBy(m => m.Name, StringComparer.OrdinalIgnoreCase) // just in case there are overloads!?
            .ToDictionary(m => m.Name, StringComparer.OrdinalIgnoreCase);

        foreach (var storedProc in data.StoredProcs)
        {
            if (internalMethods.TryGetValue(storedProc.StoredProc_Name, out var method) && !storedProc.Internal_Indicator)
            {
                var storedProcMethod = new NativeApiMethodInfo(storedProc, data.DbOutputs, data.Tables, method);
                methods[storedProcMethod.Name] = storedProcMethod;
            }
        }

        return methods;
    }

    /// <summary>
    /// ExplicitCapture leaves only the numbered group capturing, and IgnoreCase also matches
    /// "/API/JSON/".
    /// </summary>
    [GeneratedRegex("^/api/json/(?<1>[^/]+)/?$", RegexOptions.CultureInvariant | RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase)]
    private static partial Regex UrlRegex();

    /// <summary>
    /// Reads only the strings Y, y, true, N, n and false, and writes the value as a JSON boolean;
    /// both directions use YNIndicator's conversions to and from bool.
    /// </summary>
    private sealed class YNIndicatorConverter : JsonConverter<YNIndicator>
    {
        public override YNIndicator Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) => reader.GetString() switch
        {
            "Y" or "y" or "true" => true,
            "N" or "n" or "false" => false,
            _ => throw new InvalidDataException($"Cannot convert {reader.GetString()} to YNIndicator.")
        };

        public override void Write(Utf8JsonWriter writer, YNIndicator value, JsonSerializerOptions options) => writer.WriteBooleanValue(value);
    }
}
