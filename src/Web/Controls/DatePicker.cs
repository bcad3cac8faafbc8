/*
 * Obsolete text input holding a date format, set from the current culture's short date pattern
 * when each instance is created.
 */
using System;
using System.Globalization;

namespace Privobex.Web.Controls
{
    [Obsolete("Use AhDateInput", true)]
    public sealed class DatePicker : AhTextInput
    {
        public string DateFormat { get; set; } = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
    }
}
