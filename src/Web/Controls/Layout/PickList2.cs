/*
 * Renders a pick list whose items either link to a URL or post a click event back to the server.
 * Each PickListItem2 is an li holding one anchor that contains an optional image, heading and
 * description. Its properties write straight into those child controls and hide any control whose
 * value is null. An item with a handler gets an onclick script at render time, and
 * ProcessEventAsync routes the returned event to that handler.
 */
using System.Diagnostics.CodeAnalysis;

namespace Privobex.Web.Controls.Layout;

public class PickListItem2 : SimpleHtml.Li, ISimpleEventProcessor, ISimplePostControl
{
    /// <summary>
    /// The Href, Click and ClickAsync setters each throw if one of the others is already set.
    /// </summary>
    private Action? click;
    private Func<Task>? clickAsync;
    private readonly SimpleHtml.A a = new SimpleHtml.A();
    /// <summary>
    /// Assigned in the private constructor so that a caller can supply a prepared heading.
    /// </summary>
    private readonly SimpleHtml.H3 h3;
    /// <summary>
    /// These start hidden and become visible only once a non-null value is set.
    /// </summary>
    private readonly SimpleHtml.P p = new SimpleHtml.P() { Visible = false };
    private readonly SimpleHtml.Img img = new SimpleHtml.Img() { Visible = false };

    public string? Href
    {
        get => this.a.Href;
        set
        {
            if (this.click != null || this.clickAsync != null)
            {
                throw new InvalidOperationException("Cannot set both Click or ClickAsync and Href.");
            }
            this.a.Href = value;
        }
    }
    public string? Heading
    {
        get => this.h3.InnerText;
        set
        {
            this.h3.InnerText = value;
            // A null heading hides the h3 instead of writing an empty one.
            this.h3.Visible = value != null;
        }
    }
    public string? Description
    {
        get => this.p.InnerText;
        set
        {

            this.p.InnerText = value;
            this.p.Visible = value != null;

            // no-desc marks an item that has no description. The private constructor adds it, a
            // non-null value removes it, and setting null adds it back.
            if (value != null)
            {
                this.Classes.Remove("no-desc");
            }
            else
            {
                this.Classes.Add("no-desc");
            }
        }
    }
    public string? IconUrl
    {
        get => this.img.Src;
        set
        {
            this.img.Src = value;
            this.img.Visible = value != null;
        }
    }
    public bool NavigateParent
    {
        // Kept as the anchor's target attribute, so this is true only when that attribute is _top.
        get => this.a.Target == "_top";
        set => this.a.Target = value ? "_top" : null;
    }
    string? ISimplePostControl.Key
    {
        // The post key is stored in the anchor's name attribute.
        get => this.a.Attributes["name"];
        set => this.a.Attributes["name"] = value;
    }

    public PickListItem2()
        : this(new SimpleHtml.H3())
    {
    }

    /// <summary>
    /// Every other constructor ends up here. It nests the image, heading and description inside the
    /// anchor in that order, then adds the anchor as the item's only child.
    /// </summary>
    private PickListItem2(SimpleHtml.H3 heading)
    {
        this.h3 = heading;
        this.Classes.Add("no-desc");

        this.a.Controls.Add(this.img, this.h3, this.p);
        this.Controls.Add(this.a);
    }
    public PickListItem2(string href, string heading, string description, string? iconUrl = null)
        : this(href, new SimpleHtml.H3(heading), description, iconUrl)
    {
    }
    public PickListItem2(
        string href,
        SimpleHtml.H3 heading,
        string description,
        string? iconUrl = null
    ) : this(heading)
    {
        // This runs before any handler is assigned, so the Href setter does not throw here.
        this.Href = href;
        this.Description = description;
        this.IconUrl = iconUrl;
    }
    /// <summary>
    /// Shared by the handler constructors, which set no Href. Taking a tuple keeps this signature
    /// apart from the public ones.
    /// </summary>
    private PickListItem2((string heading, string description, string? iconUrl) args)
        : this(new SimpleHtml.H3(args.heading))
    {
        this.Description = args.description;
        this.IconUrl = args.iconUrl;
    }
    public PickListItem2(string heading, string description, Action click)
        : this((heading, description, null))
    {
        this.click = click;
    }
    public PickListItem2(string heading, string description, Func<Task> clickAsync)
        : this((heading, description, null))
    {
        this.clickAsync = clickAsync;
    }
    public PickListItem2(string heading, string description, string? iconUrl, Action click)
        : this((heading, description, iconUrl))
    {
        this.click = click;
    }
    public PickListItem2(string heading, string description, string? iconUrl, Func<Task> clickAsync)
        : this((heading, description, iconUrl))
    {
        this.clickAsync = clickAsync;
    }

    public Action? Click // Cannot be auto-property because of getter/setter asymmetry
    {
        get => this.click;
        set
        {
            if (this.Href != null)
            {
                throw new InvalidOperationException("Cannot set both Href and Click.");
            }
            if (this.clickAsync != null)
            {
                throw new InvalidOperationException("Cannot set both Click and ClickAsync.");
            }
            this.click = value;
        }
    }
    public Func<Task>? ClickAsync // Cannot be auto-property because of getter/setter asymmetry
    {
        get => this.clickAsync;
        set
        {
            if (this.Href != null)
            {
                throw new InvalidOperationException("Cannot set both Href and ClickAsync.");
            }
            if (this.click != null)
            {
                throw new InvalidOperationException("Cannot set both Click and ClickAsync.");
            }
            this.clickAsync = value;
        }
    }

    protected override void WriteHtml(SlimHtmlTextWriter writer)
    {
        if (this.click != null || this.clickAsync != null)
        {
            // Added only when a handler exists. The script passes click, the one event name that
            // ProcessEventAsync accepts.
            this.a.Attributes["onclick"] = "AhValidation.TriggerBlockedPostBack(this, true, 'click');";
        }

        base.WriteHtml(writer);
    }

    Task ISimpleEventProcessor.ProcessEventAsync(string eventName, string eventArgument)
    {
        if (eventName != "click")
        {
            throw new InvalidOperationException("Expected eventName to be \"click\".");
        }

        // ClickAsync takes priority. Otherwise Click runs synchronously and a completed task is
        // returned, and with no handler nothing runs.
        if (this.ClickAsync != null)
        {
            return this.ClickAsync();
        }
        else
        {
            this.Click?.Invoke();
            return Task.CompletedTask;
        }
    }

    void ISimplePostControl.SetValues(string[] values)
    {
    }
}

public class PickList2 : SimpleHtml.Ul
{
    public PickList2()
    {
        // Inserted at index 0 so item-pick-list comes before any classes that callers add.
        this.Classes.Insert(0, "item-pick-list");
    }

    public PickList2(IEnumerable<PickListItem2> listItems)
        : base(listItems)
    {
        this.Classes.Insert(0, "item-pick-list");
    }

    public TypedAccessor<PickListItem2> Items => new TypedAccessor<PickListItem2>(this.Controls);

    /// <summary>
    /// Types the children as PickListItem2; Items reads this same collection.
    /// </summary>
    protected override SimpleControlCollection CreateControlCollection()
    {
        return new SimpleControlCollection<PickListItem2>(this);
    }
}
