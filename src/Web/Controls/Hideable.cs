/*
 * Renders a block of child controls, or with a tab category no wrapper at all, followed by a
 * script that registers show, hide, required and not-required rules with the client-side
 * AhHideable object. Static factory methods build directives that pair a controlling element, one
 * or more triggering values and an action string. Add collects these directives and rejects
 * opposing actions. At render the directives are flattened into one AddDirective call per
 * triggering value, aimed at either the wrapper div's ID or a tab name derived from the category.
 * Controlling elements are flagged as needing an ID so the script can find them.
 */
using System.CodeDom.Compiler;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Web;
using Privobex.Web.ClientResources;

#nullable enable

namespace Privobex.Web.Controls;

/// <summary>
/// Provides a container that is shown or hidden depending upon conditions determined by Javascript. Renders its
/// controls wrapped in a div with the specified ID unless a tab category is given.
/// </summary>
public sealed partial class Hideable : SimplePageControl, IEnumerable, IMandatoryClientIdPolicyContainer
{
    /// <summary>
    /// Child placed in Controls by the element constructor; left unset when a tab category is used.
    /// </summary>
    private readonly Element element;
    private readonly List<HideableDirective> directives = [];
    /// <summary>
    /// Distinct actions seen so far, compared case-insensitively, and used only to detect opposing
    /// pairs in Add.
    /// </summary>
    private readonly HashSet<string> actions = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// When not blank, the control renders without a wrapper div and its script targets the tab
    /// instead of ID.
    /// </summary>
    private readonly string? tabCategory;

    public Hideable(Element element)
    {
        this.element = element;
        this.Controls.Add(this.element);
    }
    public Hideable(string tabCategory)
    {
        this.tabCategory = tabCategory;
    }

    /// <summary>
    /// Rendered as the wrapper div's id and passed to the script as the target when no tab category
    /// is given.
    /// </summary>
    public string ID { get; set; } = null!;
    bool? IMandatoryClientIdPolicyContainer.IsIdRequired => true;

    /// <summary>
    /// Each factory pairs an action string (show, hide, required or notrequired) with its
    /// triggering values; the list overloads produce one script call per value.
    /// </summary>
    public static HideableDirective ShowIf(Element controllingElement, string triggeringValue) => new StandardHideableDirective(controllingElement, triggeringValue, "show");
    public static HideableDirective ShowIf(Element controllingElement, IEnumerable<string> triggeringValues) => new MultiHideableDirective(controllingElement, triggeringValues, "show");

    public static HideableDirective HideIf(Element controllingElement, string triggeringValue) => new StandardHideableDirective(controllingElement, triggeringValue, "hide");
    public static HideableDirective HideIf(Element controllingElement, IEnumerable<string> triggeringValues) => new MultiHideableDirective(controllingElement, triggeringValues, "hide");

    public static HideableDirective RequiredIf(Element controllingElement, string triggeringValue) => new StandardHideableDirective(controllingElement, triggeringValue, "required");
    public static HideableDirective RequiredIf(Element controllingElement, IEnumerable<string> triggeringValues) => new MultiHideableDirective(controllingElement, triggeringValues, "required");

    public static HideableDirective NotRequiredIf(Element controllingElement, string triggeringValue) => new StandardHideableDirective(controllingElement, triggeringValue, "notrequired");
    public static HideableDirective NotRequiredIf(Element controllingElement, IEnumerable<string> triggeringValues) => new MultiHideableDirective(controllingElement, triggeringValues, "notrequired");

    /// <summary>
    /// Checkbox forms use the literal trigger value checked.
    /// </summary>
    public static HideableDirective ShowIfChecked(AhCheckboxInput checkbox) => new StandardHideableDirective(checkbox, "checked", "show");
    public static HideableDirective HideIfChecked(AhCheckboxInput checkbox) => new StandardHideableDirective(checkbox, "checked", "hide");
    public static HideableDirective RequiredIfChecked(AhCheckboxInput checkbox) => new StandardHideableDirective(checkbox, "checked", "required");
    public static HideableDirective NotRequiredIfChecked(AhCheckboxInput checkbox) => new StandardHideableDirective(checkbox, "checked", "notrequired");

    /// <summary>
    /// Implementing IEnumerable together with Add lets callers fill directives with
    /// collection-initializer syntax.
    /// </summary>
    IEnumerator IEnumerable.GetEnumerator()
    {
        return this.directives.GetEnumerator();
    }

    public void Add(HideableDirective directive)
    {
        // The conflict check runs only when a new action first appears; for example ShowIf then
        // HideIf throws on the second Add, while two ShowIf directives both pass.
        if (this.actions.Add(directive.Action))
        {
            if ((this.actions.Contains("hide") && this.actions.Contains("show")) || (this.actions.Contains("notrequired") && this.actions.Contains("required")))
                throw new InvalidOperationException("Cannot have show and hide directives, or required and notrequired directives.");
        }

        // The script refers to the controlling element by ID, so that element must render one.
        directive.ControllingElement.IsIdRequired = true;
        this.directives.Add(directive);
    }

    protected override void WriteHtml(SlimHtmlTextWriter writer)
    {
        // A hidden control writes neither its content nor its script.
        if (!this.Visible)
            return;

        if (string.IsNullOrWhiteSpace(this.tabCategory))
        {
            writer.WriteStartTag("div");
            writer.WriteAttribute("id", this.ID);

            base.WriteHtml(writer);

            writer.WriteEndTag();
        }
        else
        {
            base.WriteHtml(writer);
        }


        // The script block is written even when no directives were added, leaving it empty.
        writer.WriteStartTag("script");
        writer.WriteAttribute("type", "text/javascript");

        void WriteDirective(HideableDirective h, string triggeringValue)
        {
            if (string.IsNullOrWhiteSpace(this.tabCategory))
            {
                writer.Write($"AhHideable.AddDirective('{HttpUtility.JavaScriptStringEncode(h.Action)}', '{HttpUtility.JavaScriptStringEncode(this.ID)}', '{HttpUtility.JavaScriptStringEncode(h.ControllingElement.ID)}', '{HttpUtility.JavaScriptStringEncode(triggeringValue)}');");
                return;

            }
            else
            {
                // Tab target: each whitespace character becomes a hyphen and the result is
                // lowercased, so "Advanced Settings" gives tab-advanced-settings.
                writer.Write($"AhHideable.AddDirective('{HttpUtility.JavaScriptStringEncode(h.Action)}', 'tab-{HttpUtility.JavaScriptStringEncode(WhiteSpaceRegex().Replace(this.tabCategory, "-").ToLowerInvariant())}', '{HttpUtility.JavaScriptStringEncode(h.ControllingElement.ID)}', '{HttpUtility.JavaScriptStringEncode(triggeringValue)}');");
            }
        }

        // Multi directives expand to one call per value, so ShowIf(el, ["a", "b"]) writes two
        // AddDirective calls with action show.
        foreach (var d in this.directives)
        {
            if (d is StandardHideableDirective s)
                WriteDirective(d, s.TriggeringValue);
            else if (d is MultiHideableDirective m)
            {
                foreach (var v in m.TriggeringValues)
                    WriteDirective(d, v);
            }

        }

        writer.WriteEndTag(); // script
    }

    protected override IEnumerable<ClientResource> GetClientResources()
    {
        yield return TalroVelCR.AhHideable;
    }

    [GeneratedRegex(@"\s")]
    private static partial Regex WhiteSpaceRegex();

    /// <summary>
    /// The private protected constructor limits subclasses to derived types in this assembly.
    /// </summary>
    public abstract class HideableDirective
    {
        private protected HideableDirective(Element controllingElement, string action)
        {
            this.ControllingElement = controllingElement;
            this.Action = action;
        }
        public Element ControllingElement { get; }
        public string Action { get; }
    }

    private sealed class StandardHideableDirective(Element controllingElement, string triggeringValue, string action)
        : HideableDirective(controllingElement, action)
    {
        public string TriggeringValue { get; } = triggeringValue;
    }

    private sealed class MultiHideableDirective(Element controllingElement, IEnumerable<string> triggeringValues, string action)
        : HideableDirective(controllingElement, action)
    {
        /// <summary>
        /// Stored as given and enumerated when the script is written, not when the directive is
        /// built.
        /// </summary>
        public IEnumerable<string> TriggeringValues { get; } = triggeringValues;
    }
}
