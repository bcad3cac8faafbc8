/*
 * Renders a plain hyperlink, without button styling or the busy class, that posts the page back
 * and runs one server callback, either the synchronous Click or the asynchronous ClickAsync. It
 * follows the same flow as PostBackButtonLink, but its onclick calls TriggerPostBack instead of
 * TriggerBlockedPostBack. It still passes the event name "click" that ProcessEventAsync insists
 * on.
 */
using System.Threading.Tasks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;

namespace Privobex.Web.Controls.ButtonLinks;

/// <summary>
/// Renders a hyperlink that posts the form on the page back to the server.
/// </summary>
public class PostBackHyperLink : A, ISimpleEventProcessor, ISimplePostControl
{
    /// <summary>
    /// Gets or sets whether to perform validation before processing this event.
    /// </summary>
    public bool CausesValidation { get; set; } = true;

    /// <summary>
    /// Initializes a new instance of the <see cref="PostBackHyperLink"/> class.
    /// </summary>
    public PostBackHyperLink()
    {
    }
    /// <summary>
    /// Callback constructors throw on a null callback. With the parameterless constructor and
    /// neither property set, a click runs nothing.
    /// </summary>
    public PostBackHyperLink(string text, Action click) : this()
    {
        if (click == null) throw new ArgumentNullException(nameof(click));

        this.InnerText = text;
        this.click = click;
    }
    public PostBackHyperLink(object text, Action click) : this()
    {
        if (click == null) throw new ArgumentNullException(nameof(click));

        AhControls.Add(this.Controls, text);
        this.click = click;
    }
    public PostBackHyperLink(string text, Func<Task> clickAsync) : this()
    {
        if (clickAsync == null) throw new ArgumentNullException(nameof(clickAsync));

        this.InnerText = text;
        this.clickAsync = clickAsync;
    }
    public PostBackHyperLink(object text, Func<Task> clickAsync) : this()
    {
        if (clickAsync == null) throw new ArgumentNullException(nameof(clickAsync));

        AhControls.Add(this.Controls, text);
        this.clickAsync = clickAsync;
    }

    public Action Click
    {
        get => click;
        set
        {
            // Refuses any assignment, including null, while ClickAsync holds a value. To switch
            // kinds, clear ClickAsync first.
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
        // Key maps straight onto the name attribute, so setting it changes the rendered markup.
        get => Attributes["name"];
        set => Attributes["name"] = value;
    }
    void ISimplePostControl.SetValues(string[] values) { }

    private Action click;
    private Func<Task> clickAsync;

    protected override void WriteHtml(SlimHtmlTextWriter writer)
    {
        Attributes["onclick"] = "AhValidation.TriggerPostBack(this, true, 'click');";
        base.WriteHtml(writer);
    }

    Task ISimpleEventProcessor.ProcessEventAsync(string eventName, string eventArgument)
    {
        // When CausesValidation is true and the page is missing or invalid, the event is silently
        // dropped.
        if (CausesValidation && Page?.IsValid != true)
            return Task.CompletedTask;

        if (eventName != "click")
            throw new InvalidOperationException("Expected eventName to be \"click\".");

        // The async callback takes precedence. Otherwise Click runs synchronously and a completed
        // task is returned.
        if (ClickAsync != null)
            return ClickAsync();

        Click?.Invoke();
        return Task.CompletedTask;
    }
}
