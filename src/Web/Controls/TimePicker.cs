/*
 * A text input that attaches a jQuery time-picker script after itself. Time parses and formats
 * Value using TimeFormat. The script's format comes from the current culture's short time pattern,
 * converted into the picker's letter codes.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Web;
using Privobex.Web.ClientResources;

namespace Privobex.Web.Controls;

public partial class TimePicker : AhTextInput
{
    /// <summary>
    /// Indexed by regex group number minus one: the 12-hour hour, the 24-hour hour, each of those
    /// with two digits, then minutes, seconds and the AM/PM marker.
    /// </summary>
    private static readonly string[] TimeFormatReplacements = ["g", "G", "h", "H", "i", "s", "a"];

    public TimePicker()
    {
        this.Width = 100;
    }

    /// <summary>
    /// Taken from the culture current when the control is constructed.
    /// </summary>
    public string TimeFormat { get; set; } = CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;

    public TimeOnly? Time
    {
        get
        {
            // Returns null when Value is empty or does not match TimeFormat exactly.
            return TimeOnly.TryParseExact(this.Value, this.TimeFormat, out var formatted) ? formatted : null;
        }
        set
        {
            this.Value = value?.ToString(this.TimeFormat);
        }
    }

    protected override IEnumerable<ClientResource> GetClientResources()
    {
        return [TalroVelCR.jquery_timepicker];
    }
    protected override void WriteHtml(SlimHtmlTextWriter writer)
    {
        if (!this.Visible)
            return;

        base.WriteHtml(writer);

        string timePattern = ConvertTimePattern(CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern);
        string format = HttpUtility.JavaScriptStringEncode(timePattern, addDoubleQuotes: true);

        writer.Write($$"""
            <script type="text/javascript">
            $('#{{this.ID}}').timepicker({
              timeFormat: {{format}}
            }).bind('showTimepicker', function(e) { $('#{{this.ID}}').data('timepicker-list').width('{{this.Width}}');});
            </script>
            """);

    }

    /// <summary>
    /// For each match, the first successful numbered group is found; group 0 always succeeds but is
    /// filtered out by i &gt; 0. That group selects the code. For "h:mm tt", h hits group 1 giving
    /// "g", mm hits group 5 giving "i" and tt hits group 7 giving "a", so the result is "g:i a";
    /// "HH:mm" becomes "H:i".
    /// </summary>
    private static string ConvertTimePattern(string timePattern)
    {
        return TimeFormatRegex().Replace(timePattern, m =>
        {
            int index = m.Groups.Cast<Group>()
                .Select((g, i) => g.Success ? i : 0)
                .First(i => i > 0);

            return TimeFormatReplacements[index - 1];
        });
    }

    /// <summary>
    /// The lookarounds keep a lone h or H from matching inside "hh" or "HH", so doubled letters
    /// reach groups 3 and 4. All other characters, including ":", pass through unchanged.
    /// </summary>
    [GeneratedRegex("(?<1>(?<!h)h(?!h))|(?<2>(?<!H)H(?!H))|(?<3>hh)|(?<4>HH)|(?<5>m{1,2})|(?<6>s{1,2})|(?<7>t{1,2})", RegexOptions.ExplicitCapture | RegexOptions.Singleline | RegexOptions.CultureInvariant)]
    private static partial Regex TimeFormatRegex();
}
