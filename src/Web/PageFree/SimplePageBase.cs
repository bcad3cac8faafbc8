/*
 * Handles one HTML page request: it binds HTTP arguments to the page's properties, runs an
 * asynchronous life cycle over a head tree and a main-content tree, and writes the result as UTF-8
 * through a possibly compressed stream. The life cycle initializes the controls, walks the main
 * tree to name controls, collect posted values and find the trigger, DP and callback controls,
 * then hands the request to one of them or validates the postback and dispatches its event.
 * Private fields (eventName, postbackTrigger, dpControl, validationResults, endProcessing) carry
 * state from that walk to the later steps. ShouldStopProcessingRequest is checked between steps,
 * so a redirect or an already written response skips the rest. Render then picks close-modal
 * output, a partial JSON render or the full faux master page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Privobex.Diagnostics;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.HttpArgs;
using Privobex.Web.Security;

namespace Privobex.Web.PageFree;

#nullable enable

public abstract class SimplePageBase : IHttpAsyncHandler, ILogSink, IClientResourceHost
{
    /// <summary>
    /// Lives in the head tree, so the resources it gathers are written with the head content.
    /// </summary>
    private readonly ClientResourceManager ctlClientResourceManager;
    /// <summary>
    /// Root of the head tree; the constructor fills it in a fixed order, with page-supplied head
    /// controls last.
    /// </summary>
    private readonly SimplePageControl ctlHeadContent = new();
    /// <summary>
    /// Exposed as HeadContent, so controls added by derived pages and by the life cycle render
    /// after the built-in head items.
    /// </summary>
    private readonly SimplePageControl ctlAdditionalHeadContent;
    private readonly MaybeForm ctlMainContent = new();

    private readonly FormValidator ctlFormValidator = new();
    private readonly IeMessageControl ctlIeMessage = new();

    /// <summary>
    /// Stays null until a postback has been validated; IsValid treats null as valid.
    /// </summary>
    private List<ValidationResults>? validationResults;
    /// <summary>
    /// The posted control whose Key equals the "__AhTrigger" form field; it receives callback and
    /// event dispatch.
    /// </summary>
    private ISimplePostControl? postbackTrigger;
    /// <summary>
    /// The first DpControlBase met in the walk; later ones are ignored for DP posts.
    /// </summary>
    private DP.DpControlBase? dpControl;
    private AhHttpContext? httpContext;
    private string? eventName;
    private string? eventArgument;
    private string? overriddenTitle;
    /// <summary>
    /// Set once a DP control or callback handler has written the response itself, so no page HTML
    /// follows.
    /// </summary>
    private bool endProcessing;

    protected ContentCompression EnabledCompressionModes { get; set; } = ContentCompression.All;

    protected SimplePageBase()
    {
        // Children reach the page through these roots; MaybeForm.InitializeAsync reads
        // Page.Context to fill its anti-CSRF token.
        this.ctlHeadContent.Page = this;
        this.ctlMainContent.Page = this;

        this.ctlAdditionalHeadContent = new SimplePageControl();

        // The lambda reads Context when it is called, so paths map to null until
        // ProcessRequestAsync has set Context.
        this.ctlClientResourceManager = new ClientResourceManager("/resources", path => this.Context?.Server.MapPath(path));

        AhControls.Add(
            this.ctlHeadContent.Controls,
            this.ctlIeMessage,
            this.ctlClientResourceManager,
            this.ctlFormValidator,
            this.ctlAdditionalHeadContent
        );
    }

    public virtual string? Title
    {
        // A title set in code wins over the PageTitleAttribute; with neither, the title is null.
        get => this.overriddenTitle ?? this.GetType().GetCustomAttribute<PageTitleAttribute>()?.Title;
        set => this.overriddenTitle = value;
    }
    public SimpleControlCollection HeadContent => this.ctlAdditionalHeadContent.Controls;
    public SimpleControlCollection MainContent => this.ctlMainContent.Controls;

    public ClientResourceManager ClientResourceManager => this.ctlClientResourceManager;

    public AhHttpContext? Context
    {
        get => this.httpContext;
        internal set => this.httpContext = value;
    }

    public CloseModalOptions? CloseModalOptions { get; set; }
    public IEnumerable<ValidationResults> ValidationResults => this.validationResults?.AsReadOnly() ?? Enumerable.Empty<ValidationResults>();
    /// <summary>
    /// Excludes POSTs carrying the "ah-partialrender" header, so partial renders neither bind form
    /// values nor validate.
    /// </summary>
    public bool IsPostBack => this.Context is not null && this.Context.Request.HttpMethod == "POST" && !IsPartialRender();
    /// <summary>
    /// False as soon as any result is invalid; true when there are no results, as on a GET or when
    /// validation was skipped.
    /// </summary>
    public bool IsValid
    {
        get
        {
            if (this.validationResults is not null)
            {
                foreach (var result in this.validationResults)
                {
                    if (!result.IsValid)
                        return false;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Inherited is true, so a subclass of a modal page is modal as well unless it overrides this
    /// property.
    /// </summary>
    public virtual bool IsModal => this.GetType().IsDefined(typeof(ModalPageAttribute), true);
    public virtual bool IsDarkModeEnabled => false;

    /// <summary>
    /// A response redirect counts as a stop signal as well as endProcessing, so redirecting from
    /// any stage ends the life cycle.
    /// </summary>
    private bool ShouldStopProcessingRequest => this.endProcessing || (this.Context != null && this.Context.Response.IsRequestBeingRedirected);

    /// <summary>
    /// Any non-empty value counts here; PartialRender then decides whether that value is one it
    /// understands.
    /// </summary>
    public bool IsPartialRender() => !string.IsNullOrEmpty(this.Context?.Request.Headers["ah-partialrender"]);

    public virtual ISimpleControl? GetNavigationBar() => null;
    public virtual ISimpleControl? GetNotificationBar() => null;
    public virtual ISimpleControl? GetCurrentUserControl() => null;
    public virtual string? GetHelpUrl() => null;

    public void IncludeClientResource(ClientResource script)
    {
        this.ctlClientResourceManager.IncludeClientResource(script);
    }
    /// <summary>
    /// Render checks CloseModalOptions first, so once this is called the page content is replaced
    /// by the close-window output; an existing options object is reused and all three values are
    /// overwritten.
    /// </summary>
    public void CloseModalWindow(bool triggerRefresh = true, string? redirectUrl = null, object? args = null)
    {
        this.CloseModalOptions ??= new CloseModalOptions();
        this.CloseModalOptions.TriggerRefresh = triggerRefresh;
        this.CloseModalOptions.RedirectParentUrl = redirectUrl;
        this.CloseModalOptions.CloseModalArgs = args;
    }
    public void CloseModalWindow(string redirectUrl)
    {
        CloseModalWindow(triggerRefresh: true, redirectUrl, args: null);
    }

    protected virtual FauxMasterPage FauxMasterPage => this.IsModal ? FauxMasterPages.ModalPage : FauxMasterPages.NonModalPage;
    protected virtual string PageLanguage => string.Empty;
    protected virtual bool ShowIeMessage { get => this.ctlIeMessage.ShowIeMessage; set => this.ctlIeMessage.ShowIeMessage = value; }

    /// <summary>
    /// Arguments are bound before the life cycle, so InitializeAsync can already read them; nothing
    /// is written when a stage stopped processing.
    /// </summary>
    public virtual async Task ProcessRequestAsync(AhHttpContext context)
    {
        this.Context = context ?? throw new ArgumentNullException(nameof(context));
        // URL and query-string arguments are bound to the page's properties before anything else.
        HttpArgumentProvider.InitializeArguments(this, context);

        await this.ExecutePageLifeCycleAsync().ConfigureAwait(false);

        if (this.ShouldStopProcessingRequest)
            return;

        try
        {
            // Headers are set before the output stream is opened, since writing may start sending
            // the response.
            context.Response.ContentType = "text/html; charset=UTF-8";
            context.Response.ContentEncoding = TalroVel.UTF8Encoding;

            // The HTML writer is disposed before the StreamWriter, so its buffered text is flushed
            // into the stream first.
            using (var streamWriter = new StreamWriter(context.GetOutputStreamWithCompression(this.EnabledCompressionModes), TalroVel.UTF8Encoding))
            using (var writer = new SlimHtmlTextWriter(streamWriter) { DisableFormatting = true })
            {
                this.Render(writer);
            }
        }
        catch (Exception ex) when (ex is not HttpException)
        {
            // Partial output is discarded and the failure rethrown as HttpException; an
            // HttpException passes through unwrapped because of the filter.
            context.Response.Clear();
            throw new HttpException(ex.Message, ex);
        }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public async Task ExecutePageLifeCycleAsync()
    {
        // Initialization runs first and may redirect, which ends the life cycle before any control
        // processing.
        await this.InitializeAsync().ConfigureAwait(false);

        if (this.ShouldStopProcessingRequest)
            return;

        // A modal page gets a document-ready script calling inedojq_initmodal with its help URL
        // and the size and title options of its ModalPageAttribute.
        if (this.IsModal)
        {
            HeadContent.Add(
                new RenderJQueryDocReadyDelegator(w =>
                {
                    // The attribute is read when the script is written; with no attribute every
                    // size option is written as null.
                    var modalAttr = this.GetType().GetCustomAttribute<ModalPageAttribute>();

                    w.Write("inedojq_initmodal(");
                    TalroVel.Util.JavaScript.WriteJson(
                        w,
                        new
                        {
                            helpUrl = AH.NullIf(this.GetHelpUrl(), string.Empty),
                            minWidth = modalAttr is null ? null : AH.NullIf(modalAttr.MinimumWidth, 0),
                            minHeight = modalAttr is null ? null : AH.NullIf(modalAttr.MinimumHeight, 0),
                            width = modalAttr is null ? null : AH.NullIf(modalAttr.Width, 0),
                            height = modalAttr is null ? null : AH.NullIf(modalAttr.Height, 0),
                            removeTitle = modalAttr is null ? null : AH.NullIf(modalAttr.RemoveTitle, false)
                        }
                    );
                    w.Write(");");
                })
            );
        }

        // The control is added only when one is returned, and it sits in the head, outside the
        // form.
        var outsideForm = AntiCsrfContext.CreateAjaxPreFilterControl(this.httpContext);

        if (outsideForm != null)
            HeadContent.Add(outsideForm);

        // Must run before the checks below: it sets dpControl, postbackTrigger, eventName,
        // eventArgument and FormRequired.
        this.ProcessControlTree();

        // A DP post (the x-inedodp-ptype header) goes to the page's DP control, which writes the
        // response itself, as a callback handler does.
        if (this.dpControl != null && !string.IsNullOrEmpty(this.httpContext?.Request.Headers["x-inedodp-ptype"]))
        {
            // The DP control writes the response, and endProcessing keeps ProcessRequestAsync from
            // writing the page after it.
            this.dpControl.ProcessRequest(this.httpContext!);
            this.endProcessing = true;
            return;
        }

        // Becomes true in the walk when any ISimplePostControl is found, so the callback, postback
        // and event steps are skipped on pages without posted controls.
        if (this.ctlMainContent.FormRequired)
        {
            // A callback whose trigger is not an ISimpleCallbackHandler falls through to the
            // normal postback handling.
            if (this.httpContext != null && !string.IsNullOrEmpty(this.httpContext.Request.Headers["ah-callback"]))
            {
                if (this.postbackTrigger is ISimpleCallbackHandler callbackHandler)
                {
                    await callbackHandler.ProcessRequestAsync(this.httpContext, this.eventName, this.eventArgument).ConfigureAwait(false);
                    this.endProcessing = true;
                    return;
                }
            }

            if (this.IsPostBack)
            {
                // Validation runs before the event, but the event is dispatched whatever the
                // results, so handlers must read IsValid themselves.
                await this.ValidatePostBackAsync().ConfigureAwait(false);

                if (this.eventName != null)
                {
                    if (this.postbackTrigger is ISimpleEventProcessor eventProcessor)
                        await eventProcessor.ProcessEventAsync(this.eventName, this.eventArgument).ConfigureAwait(false);
                }

                // An event handler may redirect or close the request, which skips rendering.
                if (this.ShouldStopProcessingRequest)
                    return;
            }

            IncludeClientResource(TalroVelWebCR.AH);
        }

        if (this.ShouldStopProcessingRequest)
            return;

        // Runs after events, so controls prepare their HTML from the final state of the postback.
        await this.BeforeRenderAsync().ConfigureAwait(false);

        if (this.ShouldStopProcessingRequest)
            return;

        // Resources are gathered last, after controls may have been added during events and
        // BeforeRenderAsync.
        this.IncludePageClientResources();
    }

    public virtual void Log(IMessage message)
    {
        Logger.Log(message, LogTemplate);
    }

    /// <summary>
    /// Head before main; overrides should call this base so both trees are initialized.
    /// </summary>
    protected virtual async Task InitializeAsync()
    {
        await this.ctlHeadContent.InitializeAsync().ConfigureAwait(false);
        await this.ctlMainContent.InitializeAsync().ConfigureAwait(false);
    }

    private static readonly IMessage LogTemplate = Logger.CreateTemplate("Web");

    /// <summary>
    /// Walks the main tree with an explicit stack: each container's controls are visited in order
    /// and nested containers are pushed to be walked later. Controls without an ID or key get one
    /// built from their position, so the same tree yields the same names on the next request.
    /// Posted values are applied in queued callbacks after the walk, when all keys are known.
    /// </summary>
    private void ProcessControlTree()
    {
        var postback = this.IsPostBack;
        // The form field named "__AhTrigger" holds the key of the control that submitted the form;
        // it is compared with each control's key.
        var submitTrigger = this.Context?.Request.Form["__AhTrigger"];

        var stack = new Stack<TraversalState>();
        // The root state has index 0 and no parent, so every generated name starts with "ah0".
        stack.Push(new TraversalState(this.MainContent, 0, null));

        // Post processors run first and all SetValues calls after them, each group in walk order.
        var postCallbacks = new Queue<Action>();
        var singlePostCallbacks = new Queue<Action>();

        // Builds a name from the chain of container indexes: a control at index 2 inside the
        // composite at index 1 of the main content gives parts ah2, ah1, ah0, reversed to
        // "ah0_ah1_ah2" (or "ah0~ah1~ah2").
        static string getFieldName(TraversalState? state, int index, char separator)
        {
            var parts = new List<string> { $"ah{index}" };
            while (state != null)
            {
                parts.Add($"ah{state.Index}");
                state = state.Parent;
            }

            parts.Reverse();

            return string.Join(separator, parts);
        }

        while (stack.Count > 0)
        {
            // The index restarts for each container and counts every control, so adding or
            // removing any control shifts the generated names of its later siblings.
            var i = 0;

            // explicitly define arg before capturing in lambdas
            var arg = stack.Pop();

            foreach (var control in arg.Container)
            {
                // An ID is assigned only when the control requires one and has none, keeping
                // explicit IDs.
                if (control is IMandatoryClientIdPolicyContainer { IsIdRequired: true } w && string.IsNullOrEmpty(w.ID))
                    w.ID = getFieldName(arg, i, '_');

                // Deferred, so processors see the form after the walk has assigned all keys.
                if (postback && control is ISimplePostProcessor postProcessor)
                    postCallbacks.Enqueue(() => postProcessor.ProcessPost(this.Context!.Request.Form));

                if (control is ISimplePostControl postControl)
                {
                    var key = postControl.Key;

                    if (string.IsNullOrEmpty(key))
                    {
                        // The key is written back to the control so it renders under the same name
                        // it is read by on the next post.
                        key = getFieldName(arg, i, '~');
                        postControl.Key = key;
                    }

                    this.ctlMainContent.FormRequired = true;

                    // The first AhFileUpload met switches the form to multipart and receives the
                    // posted file stored under its key, if there is one.
                    if (!this.ctlMainContent.HasFileUpload && control is AhFileUpload fileUpload)
                    {
                        this.ctlMainContent.HasFileUpload = true;
                        var postedFile = this.Context?.Request.Files?[key];
                        if (postedFile != null)
                        {
                            fileUpload.UploadedFile = postedFile.InputStream;
                            fileUpload.FileName = postedFile.FileName;
                        }
                    }

                    if (postback)
                    {
                        // Compared after a key was generated, so controls without an explicit key
                        // can still be the trigger.
                        if (postControl.Key == submitTrigger)
                            this.postbackTrigger = postControl;

                        singlePostCallbacks.Enqueue(
                            () => 
                            {
                                var value = this.Context!.Request.Form.GetValues(key);
                                // A key absent from the form, or present with no values, leaves
                                // the control's current value unchanged.
                                if (value?.Length > 0)
                                    postControl.SetValues(value);

                                return;
                            }
                        );
                    }
                }

                if (control is DP.DpControlBase dp)
                    this.dpControl ??= dp;

                // The composite's own index is stored, so its children's names extend the
                // composite's position.
                if (control is SimplePageControl childComposite)
                    stack.Push(new TraversalState(childComposite.Controls, i, arg));

                i++;
            }
        }

        while (postCallbacks.Count > 0)
            postCallbacks.Dequeue()();

        while (singlePostCallbacks.Count > 0)
            singlePostCallbacks.Dequeue()();

        // Read even on requests that are not postbacks; eventArgument is read only when an event
        // name is present.
        this.eventName = this.Context == null ? null : AH.NullIf(this.Context.Request.Form["__AhEvent"], "");
        if (this.eventName != null)
            this.eventArgument = AH.NullIf(this.Context!.Request.Form["__AhEventArgument"], "");
    }

    /// <summary>
    /// Depth-first search returning the first control whose ID matches; controls that are not
    /// IMandatoryClientIdPolicyContainer are never matched by a non-null id, but their children are
    /// still searched.
    /// </summary>
    internal static ISimpleControl? FindControlById(IEnumerable<ISimpleControl> controls, string id)
    {
        foreach (var control in controls)
        {
            if (((control as IMandatoryClientIdPolicyContainer)?.ID) == id)
                return control;

            if (control is SimplePageControl compositeControl)
            {
                var subControl = FindControlById(compositeControl.Controls, id);
                if (subControl is not null)
                    return subControl;
            }
        }

        return null;
    }

    /// <summary>
    /// The anti-CSRF check runs before any validator. When "__AhSkipServerValidation" is "true" in
    /// any letter case, results stay empty and IsValid reports true.
    /// </summary>
    private async Task ValidatePostBackAsync()
    {
        var results = new List<ValidationResults>();

        AntiCsrfContext.Validate(this.Context);

        // Client validation doesn't work very well, but the first bit of support for it
        // is here: if __AhSkipServerValidation is true, the server doesn't validate because
        // we consider it to be already validated by the client. The preferred behavior when
        // JavaScript is enabled is to block the user from submitting the form, and always
        // do client-side validation. However, we support this for special circumstances that
        // we want to implement async validation.
        if (!string.Equals(this.Context!.Request.Form["__AhSkipServerValidation"], "true", StringComparison.OrdinalIgnoreCase))
            await AsyncValidateAsync(this.MainContent).ConfigureAwait(false);

        this.validationResults = results;

        async Task AsyncValidateAsync(IEnumerable<ISimpleControl> controls)
        {
            // I'm trying to be fast, especially after falling into this trap before -> http://www.dotnetperls.com/linq-optimize
            foreach (var control in controls)
            {
                if (control is ISimpleValidator { } validator)
                {
                    // Only validators that are visible SimplePageControls are counted, yet the
                    // walk below still enters invisible composites, so their visible children are
                    // validated.
                    if (control is SimplePageControl { Visible: true })
                        results.Add(await validator.ValidateAsync().ConfigureAwait(false));
                }

                if (control is SimplePageControl composite)
                    await AsyncValidateAsync(composite.Controls).ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// Modal pages get the modal style and init script, other pages the non-modal style, then the
    /// shared scripts and each tree's own resources.
    /// </summary>
    protected virtual void IncludePageClientResources()
    {
        // these two must be always be added even in side-by-side because jquery_utils uses them
        if (this.IsModal)
        {
            this.IncludeClientResources(TalroVelWebCR.ModalStyle);
            IncludeClientResource(TalroVelWebCR.inedojq_initmodal);
        }
        else
        {
            this.IncludeClientResources(TalroVelWebCR.NonmodalStyle);
        }

        this.IncludeClientResource(TalroVelCR.jquery);
        this.IncludeClientResource(TalroVelWebCR.AH);
        this.IncludeClientResource(TalroVelWebCR.inedojq_frameddialog);

        this.AddSideBySideResources();
        this.IncludeClientResources(this.ctlHeadContent.GetClientResourcesInternal());
        this.IncludeClientResources(this.ctlMainContent.GetClientResourcesInternal());

        // The modal dark style is added on top of the general dark style, not in place of it.
        if (IsDarkModeEnabled)
        {
            IncludeClientResource(TalroVelWebCR.DarkModeStyle);
            if (this.IsModal)
                IncludeClientResource(TalroVelWebCR.Modal_DarkModeStyle);
        }
    }

    /// <summary>
    /// Head before main; overrides should call this base so both trees prepare their HTML.
    /// </summary>
    internal protected virtual async Task BeforeRenderAsync()
    {
        await this.ctlHeadContent.BeforeWriteHtmlAsync().ConfigureAwait(false);
        await this.ctlMainContent.BeforeWriteHtmlAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Order of precedence: a requested modal close, then a partial render, then the full page.
    /// </summary>
    protected virtual void Render(SlimHtmlTextWriter writer)
    {
        if (this.CloseModalOptions != null)
        {
            this.RenderCloseWindow(writer, this.CloseModalOptions);
            return;
        }

        if (this.IsPartialRender())
        {
            var data = this.Context!.Request.Headers["ah-partialrender"];
            this.PartialRender(writer, data);
        }
        else
        {
            this.FullRender(writer);
        }
    }

    /// <summary>
    /// The faux master page receives two replacement sources: the built-in values and whatever
    /// GetAdditionalFauxMasterPageReplacements returns, which is null by default.
    /// </summary>
    protected virtual void FullRender(SlimHtmlTextWriter writer)
    {
        this.FauxMasterPage.Render(
            writer,
            new object?[]
            {
                new
                {
                    Language = this.PageLanguage,
                    Title = this.Title,
                    HeadContent = this.ctlHeadContent,
                    MainContent = this.ctlMainContent,
                    ProductDescription = $"{TalroVel.ApplicationName} © {DateTime.UtcNow.Year} Privobex, LLC",
                    ProductName = TalroVel.ApplicationName,
                    ProductVersion = this.GetProductVersionText(),
                    NotificationBar = this.GetNotificationBar(),
                    NavigationBar = this.GetNavigationBar(),
                    CurrentUser = this.GetCurrentUserControl()
                },
                this.GetAdditionalFauxMasterPageReplacements()
            }
        );
    }
    protected virtual void PartialRender(SlimHtmlTextWriter writer, string data)
    {
        // For this header value each posted form key is treated as a control ID and mapped to that
        // control's HTML, or to null when no control has that ID.
        if (data == "thousand")
        {
            var json = new JsonObject();
            foreach (string key in this.Context!.Request.Form.AllKeys)
            {
                // The search covers only the main content, not the head.
                var control = FindControlById(this.MainContent, key);
                string? html = null;
                if (control != null)
                {
                    // Written through ISimpleControl, as the full page writes it, so that
                    // attribute handlers run.
                    using var sw = new StringWriter();
                    using (var controlWriter = new SlimHtmlTextWriter(sw))
                        control.WriteHtml(controlWriter);
                    html = sw.ToString();
                }

                json.Add(key, html);
            }

            writer.Write(json.ToJsonString());
        }
        else
        {
            // Any other header value is echoed back HTML-encoded with status 500.
            this.Context!.Response.StatusCode = 500;
            writer.Write("Unexpected value of (\"" + System.Web.HttpUtility.HtmlEncode(data) + "\") in \"ah-partialrender\" header.");
        }
    }
    protected virtual void RenderCloseWindow(SlimHtmlTextWriter writer, CloseModalOptions options)
    {
        // RedirectUrl becomes a quoted JavaScript string or the bare word null, TriggerRefresh the
        // text true or false, and CloseArgs the JSON of the given arguments.
        FauxMasterPages.CloseModalPage.Render(
            writer,
            new
            {
                RedirectUrl = new LiteralHtml(!string.IsNullOrEmpty(options.RedirectParentUrl) ? System.Web.HttpUtility.JavaScriptStringEncode(options.RedirectParentUrl, true) : "null"),
                TriggerRefresh = options.TriggerRefresh ? "true" : "false",
                CloseArgs = new LiteralHtml(TalroVel.Util.JavaScript.ToJson(options.CloseModalArgs))
            }
        );
    }

    /// <summary>
    /// Null by default; a derived page returns an object whose values the faux master page can use
    /// as extra replacements.
    /// </summary>
    protected virtual object? GetAdditionalFauxMasterPageReplacements()
    {
        return null;
    }
    /// <summary>
    /// Major versions from 22 to 99 are years: 23.1.4 with revision 7 becomes "2023.1.4 (Build 7)",
    /// while 5.1.2 with revision 7 stays "5.1.2 (Build 7)".
    /// </summary>
    protected virtual string GetProductVersionText()
    {
        var version = TalroVel.ApplicationVersion;
        if (version == null)
            return "(TalroVel.ApplicationVersion not set)";

        if (version.Major >= 22 && version.Major < 100)
        {
            // convert year build
            return $"20{version.ToString(3)} (Build {version.Revision})";
        }
        else
        {
            return $"{version.ToString(3)} (Build {version.Revision})";
        }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    protected virtual void AddSideBySideResources()
    {
    }

    /// <summary>
    /// Shorthand for building a name/value pair with a nullable value.
    /// </summary>
    protected static KeyValuePair<string, object?> Arg(string name, object? value) => new KeyValuePair<string, object?>(name, value);

    /// <summary>
    /// One stack entry of the walk: a container, its index in its parent, and a link to the parent
    /// entry, from which getFieldName builds names.
    /// </summary>
    private sealed class TraversalState
    {
        public TraversalState(SimpleControlCollection container, int index, TraversalState? parent)
        {
            this.Container = container;
            this.Parent = parent;
            this.Index = index;
        }

        public SimpleControlCollection Container { get; }
        public TraversalState? Parent { get; }
        public int Index { get; }
    }

    /// <summary>
    /// A script element in the head that calls AhValidation.InitializeForms when the document is
    /// ready; it declares jQuery as its resource because the call uses it.
    /// </summary>
    private sealed class FormValidator : Element
    {
        public FormValidator()
            : base("script")
        {
            this.Attributes["type"] = "text/javascript";
        }

        protected override IEnumerable<ClientResource> GetClientResources()
        {
            // The validator script depends on jQuery.
            return [TalroVelCR.jquery];
        }

        protected override void WriteInnerHtml(SlimHtmlTextWriter writer)
        {
            writer.Write("$(function(){ AhValidation.InitializeForms(); });");
        }
    }

    /// <summary>
    /// Wraps the main content in a POST form with a hidden anti-CSRF field only when some control
    /// needs posting; otherwise only the children are written.
    /// </summary>
    private sealed class MaybeForm : Element
    {
        private readonly Element antiCsrfInput;
        private bool hasFileUpload;

        public MaybeForm()
            : base("form")
        {
            this.Attributes["method"] = "post";
            this.Attributes["enctype"] = "application/x-www-form-urlencoded";

            this.antiCsrfInput = new Element("input")
            {
                Visible = false,
                Attributes =
                {
                    ["type"] = "hidden",
                    ["name"] = AntiCsrfContext.TokenName
                }
            };

            this.Controls.Add(this.antiCsrfInput);
        }

        /// <summary>
        /// Set by AH Controls to avoid requiring explicit use of AhDamnedForm to get controls to render.
        /// </summary>
        public bool FormRequired
        {
            // The hidden input's visibility doubles as the flag, so the token field is written
            // exactly when the form element is.
            get => this.antiCsrfInput.Visible;
            set => this.antiCsrfInput.Visible = value;
        }
        public bool HasFileUpload
        {
            get => this.hasFileUpload;
            set
            {
                this.hasFileUpload = value;
                // Multipart encoding is needed for file uploads; clearing the flag restores URL
                // encoding.
                this.Attributes["enctype"] = value ? "multipart/form-data" : "application/x-www-form-urlencoded";
            }
        }

        protected internal override Task InitializeAsync()
        {
            // The token is read from the request's Items; without one the hidden field is written
            // with no value.
            if (this.Page?.Context?.Items[AntiCsrfContext.TokenName] is AntiCsrfToken token)
                this.antiCsrfInput.Attributes["value"] = AntiCsrfContext.EncryptToken(token);

            return base.InitializeAsync();
        }

        protected override void WriteHtml(SlimHtmlTextWriter writer)
        {
            if (this.FormRequired)
                base.WriteHtml(writer);
            else
                this.WriteInnerHtml(writer);
        }
    }

    /// <summary>
    /// Writes a style inside an IE conditional comment, so only Internet Explorer shows the
    /// div.ie-message element; it is on by default and pages turn it off through ShowIeMessage.
    /// </summary>
    private sealed class IeMessageControl : ISimpleControl
    {
        public IeMessageControl()
        {
            this.ShowIeMessage = true;
        }
        public bool ShowIeMessage { get; set; }

        public void WriteHtml(SlimHtmlTextWriter writer)
        {
            if (this.ShowIeMessage)
            {
                writer.WriteLine("<!--[if IE]>");
                writer.WriteLine("<style>");
                writer.WriteLine("div.ie-message { ");
                writer.WriteLine("display: block;");
                writer.WriteLine("height: auto;");
                writer.WriteLine("padding-top: 5px;");
                writer.WriteLine("padding-bottom: 5px;");
                writer.WriteLine("background-color: #ee9d66;");
                writer.WriteLine("}");
                writer.WriteLine("</style>");
                writer.WriteLine("<![endif]-->");
            }
        }
    }
}
