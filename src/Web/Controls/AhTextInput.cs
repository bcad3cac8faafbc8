/*
 * A single-line text input with validation settings and optional jQuery UI autocomplete. After the
 * input it emits a script. When GetAutoCompleteValues is set, the suggestion source calls back to
 * the server through AhValidation.TriggerCallback, and ProcessRequestAsync answers with a JSON
 * array of strings. Otherwise a fixed AutoCompleteValues list is serialized straight into the
 * script. Both forms select the element by id, so an id is forced whenever either is configured,
 * and the jQuery UI core resource is requested.
 */
using System.CodeDom.Compiler;
using System.Collections;
using System.Text.Json;
using Privobex.Web.ClientResources;

namespace Privobex.Web.Controls;

public class AhTextInput : AhInputBase, ISimpleValidatorEx, ISimpleCallbackHandler, IMandatoryClientIdPolicyContainer
{
    public AhTextInput() : base("text")
    {
    }

    public bool AllowBrowserAutoComplete
    {
        // Only the exact value "off" reads as false; a missing attribute counts as enabled.
        get => this.Attributes["autocomplete"] != "off";
        set => this.Attributes["autocomplete"] = value ? "on" : "off";
    }
    public string Placeholder
    {
        get => this.Attributes["placeholder"] ?? string.Empty;
        set => this.Attributes["placeholder"] = value;
    }
    public bool ReadOnly
    {
        get => this.Attributes["readonly"] == "readonly";
        set => this.Attributes["readonly"] = value ? "readonly" : null;
    }

    public string? FieldName { get; set; }
    public bool Required { get; set; }
    public ValidationType Type { get; set; }
    public string? Pattern { get; set; }
    public int? MaxLength
    {
        get => AH.ParseInt(this.Attributes["maxLength"]);
        set => this.Attributes["maxLength"] = value?.ToString();
    }
    public bool ServerValidateIfNullOrEmpty { get; set; }
    public Func<string, Task<ValidationResults>>? ServerValidateAsync { get; set; }
    public Func<string, ValidationResults>? ServerValidate { get; set; }
    public string Value
    {
        get => this.Attributes["value"] ?? string.Empty;
        set => this.Attributes["value"] = value;
    }
    public string? ValueValidationMessage { get; set; }

    public IEnumerable<string>? AutoCompleteValues { get; set; }
    public Func<string, AhHttpContext, IAsyncEnumerable<string>>? GetAutoCompleteValues { get; set; }

    protected override void SetValue(string? value) => this.Value = value;
    protected override IEnumerable<ClientResource> GetClientResources() => [TalroVelCR.jqui_core];
    /// <summary>
    /// Without any autocomplete source, the decision falls back to the inherited IsIdRequired
    /// value.
    /// </summary>
    bool? IMandatoryClientIdPolicyContainer.IsIdRequired => this.AutoCompleteValues != null || this.GetAutoCompleteValues != null ? true : this.IsIdRequired;

    protected override void WriteHtml(SlimHtmlTextWriter writer)
    {
        if (!this.Visible)
            return;

        this.EnsureAhValidatorAttribute();
        base.WriteHtml(writer);

        // The server callback takes precedence: if both sources are set, AutoCompleteValues is not
        // written.
        if (this.GetAutoCompleteValues != null)
        {
            writer.Write("<script type=\"text/javascript\">");
            writer.Write("$(function(){");
            writer.Write("$('#{0}').autocomplete(", this.ID);
            writer.Write("{");
            // A minimum length of zero, together with the focus handler that searches for an empty
            // string, shows suggestions as soon as the box gains focus, before anything is typed.
            writer.Write("minLength: 0,");
            writer.Write("source: function(request,response){");
            writer.Write("var el = document.getElementById('" + this.ID + "');");
            // The current text goes to the server as the callback argument, and the jQuery
            // response function receives the result. The error handler hands the server's response
            // text to AhValidation.SetValidationResults.
            writer.Write("AhValidation.TriggerCallback(el,'GetAutoCompleteValues', el.value, response,function(xhr){");
            writer.Write("AhValidation.SetValidationResults(el,false,xhr.responseText);");
            writer.Write("});");
            writer.Write("}");
            writer.Write("}).focus(function(){ $(this).autocomplete('search',''); });");
            writer.Write("});");
            writer.Write("</script>");
        }
        else
        {
            // Copying into a list enumerates a lazy sequence once. A null or empty source writes
            // no script at all.
            var values = new List<string>(this.AutoCompleteValues ?? []);
            if (values.Count > 0)
            {
                writer.Write("<script type=\"text/javascript\">");
                writer.Write("$(function(){");
                writer.Write("$('#{0}').autocomplete(", this.ID);
                // The list is serialized as JSON together with the options, so values containing
                // quotes do not break the script.
                TalroVel.Util.JavaScript.WriteJson(writer, new { source = values, minLength = 0 });
                writer.Write(").focus(function(){ $(this).autocomplete('search',''); });");
                writer.Write("});");
                writer.Write("</script>");
            }
        }
    }

    async Task ISimpleCallbackHandler.ProcessRequestAsync(AhHttpContext context, string eventName, string? eventArgument)
    {
        // Without a server source, this control writes nothing to the response.
        if (this.GetAutoCompleteValues == null)
            return;

        try
        {
            context.Response.ContentType = "application/json";
            // The JSON writer streams directly into the response body; disposing it flushes the
            // closing bracket.
            using (var jw = new Utf8JsonWriter(context.Response.OutputStream))
            {
                jw.WriteStartArray();
                await foreach (var available in this.GetAutoCompleteValues(eventArgument, context))
                {
                    // Null or empty suggestions are left out of the array.
                    if (!string.IsNullOrEmpty(available))
                        jw.WriteStringValue(available);
                }

                jw.WriteEndArray();
            }
        }
        catch (Exception ex)
        {
            // On failure the status is set to 500 and the exception message is written, which the
            // script's error handler then shows on the element.
            context.Response.ContentType = "application/json";
            context.Response.StatusCode = 500;
            context.Response.Write("Error: " + ex.Message);
        }
    }

    Task<ValidationResults> ISimpleValidator.ValidateAsync() => this.ValidateAsync();
    /// <summary>
    /// Overridable hook behind the interface call; the default runs the shared validation.
    /// </summary>
    protected virtual Task<ValidationResults> ValidateAsync() => this.DoValidateAsync();
}
