/*
 * Time picker component. The time is held in Text as a script literal, and the .NET time pattern
 * is translated into the client picker's format letters. A static regex table handles the
 * translation. The static helpers convert between TimeSpan and text with a given pattern, or the
 * current culture's short time pattern when none is given.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Privobex.Web.ClientResources;

namespace Privobex.Web.DP
{
    public sealed class DpTimePicker : DpComponent
    {
        /// <summary>
        /// One alternation holds a numbered group for each mapping. The group that matched selects
        /// the replacement at the same position.
        /// </summary>
        private static readonly Regex TimeFormatRegex;
        private static readonly string[] TimeFormatReplacements;
        static DpTimePicker()
        {
            // Order matters because alternatives are tried left to right at each position. A
            // single h or H is matched only when no same letter touches it, so "hh" falls through
            // to its own entry.
            var mappings = new Dictionary<string, string>
            {
                { "(?<!h)h(?!h)", "g" },
                { "(?<!H)H(?!H)", "G" },
                { "hh", "h" },
                { "HH", "H" },
                { "m{1,2}", "i" },
                { "s{1,2}", "s" },
                { "t{1,2}", "a" }
            }.ToList();

            // Example: the third entry becomes "(?<3>hh)". With ExplicitCapture only these named
            // groups capture, numbered 1 to 7.
            TimeFormatRegex = new Regex(string.Join("|", mappings.Select((p, i) => string.Format("(?<{0}>{1})", i + 1, p.Key))), RegexOptions.CultureInvariant | RegexOptions.ExplicitCapture | RegexOptions.Compiled | RegexOptions.Singleline);
            TimeFormatReplacements = mappings.Select(p => p.Value).ToArray();
        }

        public string TimeFormat { get; set; } = CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;
        public int Width { get; set; } = 100;

        public DpTimePicker() : base("dp-timepicker") { }

        public KoBindingExpression Text { get; set; }
        /// <summary>
        /// Round-trips through Text, which holds the time as a quoted script literal. When Text holds
        /// a client binding expression instead of a time, the getter returns null.
        /// </summary>
        public TimeSpan? TimeFromMidnight
        {
            // Text holds a quoted literal, so quotes are trimmed before parsing. A null time is
            // written as "\"\"", which parses back to null.
            get { return GetTimeFromMidnight(((string)Text)?.Trim('"'), this.TimeFormat); }
            set { Text = FormatTime(value, this.TimeFormat); }
        }

        public static TimeSpan? GetTimeFromMidnight(string value, string format = null)
        {
            format = format ?? CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;

            DateTime dt;
            // The pattern steers parsing through the short time pattern. NoCurrentDateDefault
            // keeps the date out of the result. Null or unparseable input returns null.
            if (DateTime.TryParse(value, new DateTimeFormatInfo { ShortTimePattern = format }, DateTimeStyles.NoCurrentDateDefault, out dt))
                return dt.TimeOfDay;
            else
                return null;
        }
        public static string FormatTime(TimeSpan? value, string format = null)
        {
            format = format ?? CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;

            if (!value.HasValue)
                return null;

            // The time is added to the minimum date so it can be formatted as a time of day.
            // Example: 13:05 with "h:mm tt" under en-US gives "1:05 PM", then "1:05 pm".
            return (DateTime.MinValue + value.Value).ToString(format).ToLower();
        }

        protected override IEnumerable<ClientResource> GetClientResources()
        {
            yield return TalroVelWebCR.dp_timepicker;
        }

        protected override Dictionary<string, string> GetParameters()
        {
            return new Dictionary<string, string>
            {
                { "Text", Text },
                { "TimeFormat", KoBindingExpression.Format(ConvertTimePattern(this.TimeFormat)) },
                { "Width", this.Width.ToString() }
            };
        }

        private static string ConvertTimePattern(string timePattern)
        {
            return TimeFormatRegex.Replace(
                timePattern,
                m => TimeFormatReplacements[Enumerable.Cast<Group>(m.Groups).Select((g, i) => g.Success ? i : 0).First(i => i > 0) - 1]
            );
        }
    }
}
