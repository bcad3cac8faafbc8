/*
 * A text input that holds a date as the current culture's short date string and renders a jQuery
 * datepicker for it. Browser autocomplete is turned off, and an id is always required so the
 * generated script can find the element.
 */
using System.CodeDom.Compiler;
using System.Text.RegularExpressions;
#nullable enable

namespace Privobex.Web.Controls;

public sealed partial class AhDateInput : AhTextInput, IMandatoryClientIdPolicyContainer
{
    public AhDateInput() => this.AllowBrowserAutoComplete = false;

    public DateOnly? Value
    {
        // Text that does not parse under the current culture reads as null instead of throwing.
        get => DateOnly.TryParse(base.Value, out var d) ? d : null;
        set => base.Value = value?.ToShortDateString();
    }

    bool? IMandatoryClientIdPolicyContainer.IsIdRequired => true;

    protected override void WriteHtml(SlimHtmlTextWriter writer)
    {
        if (!this.Visible)
            return;

        base.WriteHtml(writer);

        var dateFormat = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
        // Maps .NET pattern tokens to datepicker tokens: each M becomes m, and a run of four or
        // more y becomes yy, so "MM/dd/yyyy" turns into "mm/dd/yy".
        var jsDateFormat = DateFormatRegex().Replace(dateFormat, m => m.ValueSpan[0] == 'M' ? "m" : "yy");

        ((ISimpleControl)new JQueryInvocation(this, "datepicker", new { dateFormat = jsDateFormat })).WriteHtml(writer);
    }

    [GeneratedRegex("M|y{4,}")]
    private static partial Regex DateFormatRegex();
}
