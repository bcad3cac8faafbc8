/*
 * Renders a button-styled link whose click triggers a blocked postback and then runs one server
 * callback, either the synchronous Click or the asynchronous ClickAsync. The rendered onclick
 * sends the event name "click", which ProcessEventAsync requires, and validation is checked before
 * the callback runs.
 */
using System.Threading.Tasks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;

namespace Privobex.Web.Controls.ButtonLinks;

/// <summary>
/// Renders a button styled hyperlink that posts the form on the page back to the server.
/// </summary>
public class PostBackButtonLink : ButtonLink, ISimpleEventProcessor, ISimplePostControl
{
    /// <summary>
    /// Gets or sets whether to perform validation before processing this event.
    /// </summary>
    public bool CausesValidation { get; set; } = true;

    /// <summary>
    /// Initializes a new instance of the <see cref="PostBackButtonLink"/> class.
    /// </summary>
    public PostBackButtonLink()
    {
    }
    /// <summary>
    /// Each callback constructor rejects a null callback. With the parameterless constructor and
    /// neither property set, a click runs nothing.
    /// </summary>
    public PostBackButtonLink(string text, Action click) : this()
    {
        ArgumentNullException.ThrowIfNull(click);

        this.InnerText = text;
        this.click = click;
    }
    public PostBackButtonLink(object text, Action click) : this()
    {
        ArgumentNullException.ThrowIfNull(click);

        AhControls.Add(this.Controls, text);
        this.click = click;
    }
    public PostBackButtonLink(string text, Func<Task> clickAsync) : this()
    {
        ArgumentNullException.ThrowIfNull(clickAsync);

        this.InnerText = text;
        this.clickAsync = clickAsync;
    }
    public PostBackButtonLink(object text, Func<Task> clickAsync) : this()
    {
        ArgumentNullException.ThrowIfNull(clickAsync);

        AhControls.Add(this.Controls, text);
        this.clickAsync = clickAsync;
    }

    public Action Click
    {
        get => click;
        set
        {
            // Throws whenever ClickAsync already holds a value, even when assigning null, so the
            // two callbacks stay mutually exclusive.
            if (clickAsync != null)
                throw new InvalidOperationException("Cannot set both Click and ClickAsync.");

            click = value;
        }
    }

    public Func<Task> ClickAsync
    {
        get => clickAsync;
        set
        {
            if (click != null)
                throw new InvalidOperationException("Cannot set both Click and ClickAsync.");

            clickAsync = value;
        }
    }

    string ISimplePostControl.Key
    {
        // The post key is stored in the rendered name attribute rather than in a field.
        get => this.Attributes["name"];
        set => this.Attributes["name"] = value;
    }
    /// <summary>
    /// Posted values are ignored; the link reacts only through ProcessEventAsync.
    /// </summary>
    void ISimplePostControl.SetValues(string[] values) { }

    private Action click;
    private Func<Task> clickAsync;

    protected override void WriteHtml(SlimHtmlTextWriter writer)
    {
        this.Classes.Add("show-when-busy");
        this.Attributes["onclick"] = "AhValidation.TriggerBlockedPostBack(this, true, 'click');";
        base.WriteHtml(writer);
    }

    Task ISimpleEventProcessor.ProcessEventAsync(string eventName, string eventArgument)
    {
        // With no Page, the null-conditional gives null, which is not true, so a validating click
        // is skipped. An invalid page also returns here, before the event name is checked.
        if (this.CausesValidation && this.Page?.IsValid != true)
            return Task.CompletedTask;

        if (eventName != "click")
            throw new InvalidOperationException("Expected eventName to be \"click\".");

        // ClickAsync takes precedence when set, and its task is handed back for the caller to
        // await.
        if (this.ClickAsync != null)
            return this.ClickAsync();

        this.Click?.Invoke();
        return Task.CompletedTask;
    }
}
