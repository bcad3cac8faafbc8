/*
 * Renders a text input tied to a client time-picker plugin and reads its value back as a time of
 * day. TimeFormat, a .NET time pattern, drives both sides: the server parses and formats Value
 * with it, and the regex built once in the static constructor rewrites it into the plugin's format
 * letters for the emitted script. Validation accepts an empty value but rejects non-empty text
 * that TimeFromMidnight cannot parse.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Web;
using Privobex.Web.ClientResources;

namespace Privobex.Web.Controls;

public sealed class AhTimePicker : AhTextInput, IMandatoryClientIdPolicyContainer
{
    private static readonly Regex TimeFormatRegex;
    private static readonly string[] TimeFormatReplacements;

    static AhTimePicker()
    {
        // Order matters: the position of a pattern here is the group number its match gets and
        // also the index of its replacement. The lookarounds stop a lone h or H from matching
        // inside hh or HH, which have their own entries.
        var patterns = new Dictionary<string, string>
        {
            { @"(?<!h)h(?!h)", "g" },
            { @"(?<!H)H(?!H)", "G" },
            { @"hh", "h" },
            { @"HH", "H" },
            { @"m{1,2}", "i" },
            { @"s{1,2}", "s" },
            { @"t{1,2}", "a" },
        }.ToList();

        // Each pattern becomes a group named by its position, starting at 1; ExplicitCapture means
        // these named groups and group 0 are the only groups.
        TimeFormatRegex = new Regex(
            string.Join("|", patterns.Select((p, i) => $"(?<{i + 1}>{p.Key})")),
            RegexOptions.ExplicitCapture | RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.CultureInvariant
        );

        TimeFormatReplacements = patterns.Select(p => p.Value).ToArray();
    }

    public AhTimePicker()
    {
        // Falls back to the current culture's short time pattern when no format is set.
        if (string.IsNullOrEmpty(this.TimeFormat))
            this.TimeFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;

        this.Width = 100;
    }

    /// <summary>
    /// The emitted script selects the input by its ID, so an ID must be rendered.
    /// </summary>
    bool? IMandatoryClientIdPolicyContainer.IsIdRequired => true;

    public string TimeFormat { get; set; }

    public TimeSpan? TimeFromMidnight
    {
        // NoCurrentDateDefault leaves the date at its minimum, so only TimeOfDay carries the
        // parsed time; text that fails to parse gives null.
        get => DateTime.TryParse(this.Value, new DateTimeFormatInfo { ShortTimePattern = this.TimeFormat }, DateTimeStyles.NoCurrentDateDefault, out var time) ? time.TimeOfDay : null;
        set
        {
            if (value.HasValue)
                this.Value = (DateTime.MinValue + value.Value).ToString(this.TimeFormat);
            else
                this.Value = null;
        }
    }

    protected override async Task<ValidationResults> ValidateAsync()
    {
        var valResults = await base.ValidateAsync();

        if (!valResults.IsValid)
            return valResults;

        // Runs only after the base checks pass, so an empty value is left to them.
        if (!string.IsNullOrEmpty(this.Value) && this.TimeFromMidnight == null)
            return new ValidationResults(false, "Time format is invalid");

        return true;
    }
    protected override IEnumerable<ClientResource> GetClientResources() => [TalroVelCR.jquery_timepicker];

    protected override void WriteHtml(SlimHtmlTextWriter writer)
    {
        if (!this.Visible)
            return;

        base.WriteHtml(writer);

        writer.WriteStartTag("script");
        // The showTimepicker handler sets the dropdown list to the control's Width.
        writer.WriteAttribute("type", "text/JavaScript");
        // The client format comes from TimeFormat, the pattern the server parses the value with.
        writer.Write("$('#{0}').timepicker({{timeFormat:{1}}}).bind('showTimepicker',function(e){{$('#{0}').data('timepicker-list').width('{2}');}});", this.ID, HttpUtility.JavaScriptStringEncode(ConvertTimePattern(this.TimeFormat), true), this.Width);
        writer.WriteEndTag();
    }

    private static string ConvertTimePattern(string timePattern)
    {
        // Takes the first successful group other than group 0 and uses its number minus one as the
        // replacement index, e.g. "h:mm tt" becomes "g:i a": h hits group 1, mm group 5 and tt
        // group 7, while the colon and the space pass through unchanged.
        return TimeFormatRegex.Replace(timePattern, m => TimeFormatReplacements[m.Groups.Cast<Group>().Select((g, i) => g.Success ? i : 0).First(i => i > 0) - 1]);
    }
}
