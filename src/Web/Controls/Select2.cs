/*
 * Enhances a select element with the select25 client plugin, with options either rendered up front
 * or fetched on demand. When GetOptionsAsync is set, the client's ajax transport sends the search
 * term through a callback to ProcessRequestAsync, which returns JSON results, and only the current
 * value is rendered as an option. Otherwise the option controls are rendered in optgroups, with
 * selection taken from SelectedValues or SelectedValue. Posted values arrive through SetValues or
 * ProcessPost, and AutoPostBack routes client changes to ProcessEventAsync.
 */
using System.Collections.Specialized;
using System.Text.Json;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls;

public sealed class Select2 : Select, ISimpleEventProcessor, ISimplePostControl, IMandatoryClientIdPolicyContainer, ISimpleCallbackHandler, ISimplePostProcessor
{
    /// <summary>
    /// Null until set; the SelectedValues getter turns null into an empty array.
    /// </summary>
    private string[] currentSelectedValues;

    public Select2()
    {
    }
    public Select2(IEnumerable<Option> items) : base(items)
    {
    }

    public Func<Task> SelectedValueChangedAsync { get; set; }
    public bool AutoPostBack { get; set; }
    public bool Cache { get; set; }
    public string Key
    {
        get => this.Attributes["name"];
        set => this.Attributes["name"] = value;
    }
    public string PlaceHolder
    {
        get => this.Attributes["data-placeholder"];
        set => this.Attributes["data-placeholder"] = value;
    }
    public Func<string, AhHttpContext, IAsyncEnumerable<Option>> GetOptionsAsync { get; set; }
    public string[] SelectedValues 
    {
        get => this.currentSelectedValues ?? [];
        set => this.currentSelectedValues = value;
    }
    public bool AllowOptionCreation { get; set; }
    bool? IMandatoryClientIdPolicyContainer.IsIdRequired => true;

    /// <summary>
    /// Only the "change" event from the AutoPostBack script is handled; any other name throws.
    /// </summary>
    Task ISimpleEventProcessor.ProcessEventAsync(string eventName, string eventArgument)
    {
        if (eventName != "change")
            throw new NotImplementedException();

        return this.SelectedValueChangedAsync != null
            ? this.SelectedValueChangedAsync()
            : Task.CompletedTask;
    }
    protected override IEnumerable<ClientResource> GetClientResources() => [TalroVelCR.select2v5];
    void ISimplePostControl.SetValues(string[] values)
    {
        // With a fixed option list and no option creation, posted values not among Items are
        // dropped, e.g. ["b","x"] against options a and b becomes ["b"].
        if (!this.AllowOptionCreation && this.GetOptionsAsync == null)
        {
            values = values?
                .Where(v => this.Items.Any(i => i.Value == v))
                .ToArray();
        }

        // A null values array leaves SelectedValue null and SelectedValues empty.
        this.SelectedValue = values?.FirstOrDefault();
        this.SelectedValues = values;
    }
    /// <summary>
    /// Prefers the multi-value list, then the single value; null means the options keep their own
    /// Selected flags.
    /// </summary>
    private string[] GetValues() => this.SelectedValues?.Length > 0
        ? this.SelectedValues
        : !string.IsNullOrEmpty(this.SelectedValue)
        ? [this.SelectedValue]
        : null;
    protected override void WriteInnerHtml(SlimHtmlTextWriter writer)
    {
        // On-demand options are not rendered; only the current value is written as an option, with
        // the value itself as its text, so the plugin can show it.
        if (this.GetOptionsAsync != null)
        {
            if (this.SelectedValue != null)
            {
                writer.WriteStartTag("option");
                writer.WriteAttribute("value", this.SelectedValue);
                writer.WriteEncodedText(this.SelectedValue);
                writer.WriteEndTag();//</option>
            }

            return;
        }

        string[] values = this.GetValues();

        // GroupBy merges options that share an OptGroup even if they are not adjacent, and groups
        // keep the order in which they first appear.
        foreach (var group in this.Controls.Cast<Option>().GroupBy(c => c.OptGroup))
        {
            if (!string.IsNullOrEmpty(group.Key))
            {
                writer.WriteStartTag("optgroup");
                writer.WriteAttribute("label", group.Key);
            }

            foreach (var opt in group)
            {
                bool current = opt.Selected;
                // Selected is set only for rendering and then restored, so the options' own state
                // does not change.
                if (values?.Length > 0)
                    opt.Selected = values.Contains(opt.Value);
                ((ISimpleControl)opt).WriteHtml(writer);
                opt.Selected = current;
            }

            if (!string.IsNullOrEmpty(group.Key))
                writer.WriteEndTag();//</optgroup>
        }
    }
    protected override void WriteHtml(SlimHtmlTextWriter writer)
    {
        if (!this.Visible)
            return;

        base.WriteHtml(writer);

        writer.Write("<script type=\"text/javascript\">");

        writer.Write("$('#" + this.ID + "')");
        writer.Write(".select25({");

        // tags: true lets the user enter values that are not in the list.
        if (this.AllowOptionCreation)
        {
            writer.Write("tags: true,");
        }

        if (this.GetOptionsAsync != null)
        {
            writer.Write("ajax: { transport: function (params, success, failure) {");
            // The search term goes to the server as the eventArgument of the 'select25' callback,
            // and the plugin's success and failure handlers receive its result.
            writer.Write("AhValidation.TriggerCallback(document.getElementById('" + this.ID + "'), 'select25', params.data.term, success, failure);");
            writer.Write("}, delay: 500 ");
            if (this.Cache)
                writer.Write(", cache: true ");
            writer.Write("},");
        }

        writer.Write("})");

        if (this.AutoPostBack)
        {
            writer.Write(".on('change', function(){ AhValidation.TriggerPostBack(this, false,'change'); })");
        }

        writer.Write(";");

        writer.Write("</script>");
    }

    async Task ISimpleCallbackHandler.ProcessRequestAsync(AhHttpContext context, string eventName, string eventArgument)
    {
        try
        {
            // Any failure, including these two checks, is caught below and returned as a 500
            // response carrying the exception message.
            if (eventName != "select25")
                throw new InvalidOperationException("Expected event code select25.");

            if (this.GetOptionsAsync == null)
                throw new InvalidOperationException("GetOptions is not set");

            var matches = await this.GetOptionsAsync(eventArgument, context).ToListAsync(context.CancellationToken);

            context.Response.ContentType = "application/json";

            // Each option becomes an id, text and selected entry under results.
            context.Response.Write(JsonSerializer.Serialize(new
            {
                results = matches.Select(o => new
                {
                    id = o.Value,
                    text = o.InnerText,
                    selected = o.Selected
                })
            }));
        }
        catch (Exception e)
        {
            context.Response.ContentType = "application/json";
            context.Response.StatusCode = 500;
            context.Response.Write("Error: " + e.Message);
        }
    }

    void ISimplePostProcessor.ProcessPost(NameValueCollection form)
    {
        // A multi-select posts the key once per chosen value; a missing key or a null form gives a
        // null SelectedValue and an empty SelectedValues.
        this.SelectedValue = form?.GetValues(this.Key)?.FirstOrDefault();
        this.SelectedValues = form?.GetValues(this.Key) ?? [];
    }
}
