/*
 * A password input that keeps its value in a field rather than in the attributes, so the visible
 * box renders without it. After the box it writes a hidden input with the same name, carrying the
 * password protected by EncryptionKey and Base64-encoded. On post, a non-empty typed value wins.
 * Otherwise the hidden value is decoded and unprotected, so an untouched field keeps its password
 * across the round trip, which is what the "unchanged" placeholder tells the user. Validation
 * settings are exposed through ISimpleValidatorEx.
 */
using System.CodeDom.Compiler;
using System.Security;
using Privobex.Web.ClientResources;
using Privobex.Web.Security;

namespace Privobex.Web.Controls;

public sealed class AhPasswordInput : Element, ISimplePostControl, ISimpleValidatorEx
{
    private string? currentPassword;

    public AhPasswordInput() : base("input")
    {
        this.Attributes["type"] = "password";
        this.Placeholder = "unchanged";
    }

    public SecureString? Password
    {
        get => AH.CreateSecureString(this.PasswordValue);
        // A null or empty SecureString clears the stored value, which then reads back as an empty
        // string.
        set => this.PasswordValue = value?.Length > 0 ? AH.Unprotect(value) : null;
    }
    public string PasswordValue
    {
        get => this.currentPassword ?? string.Empty;
        set => this.currentPassword = value;
    }

    public bool AllowBrowserAutoComplete
    {
        get => this.Attributes["autocomplete"] != "off";
        set => this.Attributes["autocomplete"] = value ? "on" : "off";
    }
    public string? Placeholder
    {
        get => this.Attributes["placeholder"];
        set => this.Attributes["placeholder"] = value;
    }
    public bool Disabled
    {
        get => !string.IsNullOrEmpty(this.Attributes["disabled"]);
        set => this.Attributes["disabled"] = value ? "disabled" : null;
    }

    string? ISimplePostControl.Key
    {
        get => this.Attributes["name"];
        set => this.Attributes["name"] = value;
    }
    string? ISimpleValidatorEx.Value => this.PasswordValue;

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
    public Func<string?, Task<ValidationResults>>? ServerValidateAsync { get; set; }
    public Func<string?, ValidationResults>? ServerValidate { get; set; }
    public string? ValueValidationMessage { get; set; }

    void ISimplePostControl.SetValues(string?[]? values)
    {
        string? clientValue;
        string? postedValue;

        // Two values follow document order: the visible box comes first and the hidden field
        // second. One value is taken as the hidden field. None, or more than two, leaves the
        // password as it was.
        if (values != null && values.Length == 2)
        {
            clientValue = values[0];
            postedValue = values[1];
        }
        else if (values != null && values.Length == 1)
        {
            clientValue = null;
            postedValue = values[0];
        }
        else
        {
            return;
        }

        // Anything typed into the visible box replaces the stored password, and the hidden copy is
        // ignored.
        if (!string.IsNullOrEmpty(clientValue))
        {
            this.PasswordValue = clientValue;
            return;
        }

        if (!string.IsNullOrEmpty(postedValue))
        {
            // A posted value that is not valid Base64 throws FormatException here.
            var bytes = Convert.FromBase64String(postedValue);
            var unprotected = EncryptionKey.Unprotect(bytes);
            this.PasswordValue = TalroVel.UTF8Encoding.GetString(unprotected);
        }
    }

    protected override void WriteHtml(SlimHtmlTextWriter writer)
    {
        if (!this.Visible)
            return;

        // The validator attributes must be in place before base.WriteHtml writes the element's
        // attributes.
        this.EnsureAhValidatorAttribute();
        base.WriteHtml(writer);

        // An empty password is still protected and emitted, so a visible control always writes its
        // hidden companion.
        var protectedValue = Convert.ToBase64String(EncryptionKey.Protect(TalroVel.UTF8Encoding.GetBytes(this.PasswordValue ?? string.Empty)));
        writer.WriteStartTag("input");
        writer.WriteAttribute("type", "hidden");
        writer.WriteAttribute("name", this.Attributes["name"]);
        writer.WriteAttribute("value", protectedValue);
        writer.WriteEndTag();
    }

    Task<ValidationResults> ISimpleValidator.ValidateAsync() => this.DoValidateAsync();
}
