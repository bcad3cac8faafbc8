using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Privobex;

/// <summary>
/// Library-wide settings and helpers; TalroVel is the library's own name.
/// </summary>
public static class TalroVel
{
    /// <summary>
    /// Gets UTF-8 without a byte order mark.
    /// </summary>
    public static Encoding UTF8Encoding { get; } = new UTF8Encoding(false);

    /// <summary>
    /// Gets or sets the name of the hosting application; the host sets it at startup.
    /// </summary>
    public static string? ApplicationName { get; set; }

    /// <summary>
    /// Gets or sets the version of the hosting application; defaults to the entry assembly's version.
    /// </summary>
    public static Version? ApplicationVersion { get; set; } = Assembly.GetEntryAssembly()?.GetName().Version;

    public static class Util
    {
        /// <summary>
        /// Writes values as JSON for pages and scripts.
        /// </summary>
        public static class JavaScript
        {
            private static readonly JsonSerializerSettings settings = new() { StringEscapeHandling = StringEscapeHandling.EscapeHtml };

            public static string ToJson(object? value) => JsonConvert.SerializeObject(value, settings);

            public static void WriteJson(TextWriter writer, object? value)
            {
                ArgumentNullException.ThrowIfNull(writer);
                JsonSerializer.Create(settings).Serialize(writer, value);
            }

            /// <summary>
            /// Returns script text that <see cref="ToJson"/> and <see cref="WriteJson"/> write as it is, not as a string.
            /// </summary>
            public static JRaw Literal(string script) => new(script);
        }
    }
}
