using System.Reflection;
using System.Text;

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
}
