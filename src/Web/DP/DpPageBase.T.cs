using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.PageFree;
using Privobex.Web.Security;
using Newtonsoft.Json;

namespace Privobex.Web.DP
{
    /// <summary>
    /// Provides a base class for Data Protocol pages that allow for processing post data as well as rendering the page UI.
    /// </summary>
    /// <typeparam name="TDataIn">Post data type.</typeparam>
    /// <typeparam name="TDataOut">Viewmodel data type.</typeparam>
    public abstract class DpPageBase<TDataIn, TDataOut> : DpPageBase, IDpContextHost<TDataIn, TDataOut>
        where TDataIn : class, new()
        where TDataOut : class, new()
    {
        // temporary to help weed out mistakes with legacy DpPageBase implementations
        private bool initialized = false;
        private string overriddenTitle;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="DpPageBase{TDataIn,TDataOut}"/> class.
        /// </summary>
        protected DpPageBase()
        {
        }

        /// <summary>
        /// Gets or sets the post URL that the view model data will be sent to. If null (the default), the data will be sent
        /// to the current page URL. This provides an editing experience when using alternate URLs such as "/page/save/$id".
        /// </summary>
        public string PostUrl { get; set; }
        /// <summary>
        /// Gets or sets the URL that the browser will be redirected to when the post operation succeeds. If null (the default),
        /// no redirect will occur.
        /// </summary>
        public string RedirectUrl { get; set; }
        /// <summary>
        /// Gets the title of the page as specified by the PageTitle attribute.
        /// </summary>
        protected string Title
        {
            get
            {
                var title = this.overriddenTitle;
                if (title == null)
                {
                    var attribute = GetType().GetCustomAttribute<PageTitleAttribute>();
                    if (attribute == null)
                        return null;

                    title = attribute.Title;
                }

                return title;
            }
            set
            {
                this.overriddenTitle = value;
            }
        }
        /// <summary>
        /// Gets the interval at which the page should silently refresh its view model. If zero or null, never refreshes.
        /// </summary>
        public virtual int? RefreshInterval
        {
            get { return null; }
        }
        /// <summary>
        /// Gets the faux master page that should be used to render the page. By default, the page will
        /// use the modal faux master page if it is rendered in a modal page, otherwise it uses the non-modal faux master page.
        /// </summary>
        protected virtual FauxMasterPage FauxMasterPage
        {
            get
            {
                return this.IsModal() ? FauxMasterPages.ModalPage : FauxMasterPages.NonModalPage;
            }
        }

        /// <summary>
        /// Processes the given post data and returns viewmodel data. Note that the DP client automatically clears
        /// non-NoSave properties before this method is invoked.
        /// </summary>
        /// <param name="data">Post data.</param>
        /// <returns>View model data.</returns>
        public virtual TDataOut ProcessData(TDataIn data)
        {
            return this.CreateInitialData();
        }

        /// <summary>
        /// Creates the initial data to send to the client.
        /// </summary>
        /// <returns>Initial data.</returns>
        public virtual TDataOut CreateInitialData()
        {
            return new TDataOut();
        }

        /// <summary>
        /// Called by the ASP.NET runtime when the page is to be rendered.
        /// </summary>
        /// <param name="context">ASP.NET HTTP context.</param>
        protected sealed override void ProcessRequest(AhHttpContext context)
        {
            // PostUrl is reset to the requested path and query on every request, so a value set
            // before this point never survives; set it in Initialize() to post elsewhere.
            this.PostUrl = context.Request.Url.PathAndQuery;
            this.Context = context;
            this.Initialize();
            // Initialize() is virtual, and only the base version sets the flag, so an override
            // that skips base.Initialize() fails here on every request.
            if (!this.initialized)
            {
                throw new InvalidOperationException("DpPageBase was not initialized; when overriding Initialize(), make sure to call base.Initialize()");
            }

            // Request types are compared case-insensitively; anything but GET or POST is rejected
            // with an exception.
            if (string.Equals(context.Request.HttpMethod, "GET", StringComparison.OrdinalIgnoreCase))
            {
                // rendering the page.
                this.IncludePageClientResources();

                // Output is buffered so that if rendering throws, the partial HTML can still be
                // cleared before anything reaches the client.
                context.Response.BufferOutput = true;
                context.Response.ContentType = "text/html";

                bool ok = false;
                try
                {
                    using (var writer = new SlimHtmlTextWriter(context.Response.Output))
                        this.RenderPage(writer);
                    ok = true;
                }
                finally
                {
                    // ok stays false only when RenderPage or the writer disposal throws; the
                    // buffered partial page is discarded and the exception still propagates.
                    if (!ok)
                        context.Response.Clear();
                }
            }
            else if (string.Equals(context.Request.HttpMethod, "POST", StringComparison.OrdinalIgnoreCase))
            {
                this.ProcessPostRequest();
            }
            else
            {
                throw new InvalidOperationException("Invalid request type.");
            }
        }

        /// <summary>
        /// Gets the DP root element control; usually a LiteralHtml instance.
        /// </summary>
        /// <returns>DP root element control.</returns>
        protected virtual ISimpleControl CreateMainContentControl()
        {
            string text;
            // The page markup is read from an embedded resource named by the base resource path
            // plus ".html" in the page's own assembly, with the path kept as given, while the .js
            // and .css names are lower-cased.
            using (var stream = new ClientResource(this.GetType().Assembly, this.GetBaseResourcePath() + ".html").Open(this.ctlClientResourceManager))
            using (var reader = new StreamReader(stream, TalroVel.UTF8Encoding))
                text = reader.ReadToEnd();

            return new LiteralHtml(text, false);
        }

        private void SetControlIds(Element mainContentControl)
        {
            // The lambda is first assigned null so it can call itself recursively through the
            // variable.
            Action<SimpleControlCollection, bool?, string> setIds = null;
            setIds = (col, policy, parentId) =>
            {
                for (int i = 0; i < col.Count; i++)
                {
                    // Only elements carry IDs and children here; other controls are skipped.
                    if (col[i] is not Element c)
                        continue;
                    // A control that implements IMandatoryClientIdPolicyContainer sets the policy
                    // for itself and its children; other controls inherit the policy of the
                    // nearest ancestor that set one.
                    var controlPolicy = (c as IMandatoryClientIdPolicyContainer)?.IsIdRequired ?? policy;
                    if (controlPolicy == true && string.IsNullOrEmpty(c.ID))
                    {
                        if (!string.IsNullOrEmpty(parentId))
                            c.ID = parentId + "_";

                        // Generated IDs chain the parent's ID and the position in the collection,
                        // e.g. a third child (index 2) under "form" becomes "form_dp2", and one
                        // with no parent ID becomes "dp2". Controls that already have an ID keep
                        // it.
                        c.ID = c.ID + "dp" + i;
                    }

                    setIds(c.Controls, controlPolicy, c.ID);
                }
            };

            // The walk starts with the policy off, so IDs are added only beneath a container that
            // asks for them.
            setIds(mainContentControl.Controls, false, null);
        }

        /// <summary>
        /// Called before the page is rendered; derived classes should initialize the page using this method.
        /// </summary>
        protected virtual void Initialize()
        {
            // temporary to help weed out mistakes with legacy DpPageBase implementations
            this.initialized = true;
        }
        /// <summary>
        /// Includes client resources that are used to render the page. Subclasses should call the base method.
        /// </summary>
        protected virtual void IncludePageClientResources()
        {
            this.IncludeClientResource(TalroVelWebCR.DP);
            if (this.IsModal())
                this.IncludeClientResource(TalroVelWebCR.inedojq_initmodal);

            var javaScriptResource = this.GetJavascriptResource();
            if (javaScriptResource != null)
                this.IncludeClientResource(javaScriptResource);

            var cssResource = this.GetStylesheetResource();
            if (cssResource != null)
                this.IncludeClientResource(cssResource);
        }
        /// <summary>
        /// Renders the page.
        /// </summary>
        /// <param name="writer">HTML writer object.</param>
        protected virtual void RenderPage(SlimHtmlTextWriter writer)
        {
            // When CloseModalOptions is set, only the close-window script is rendered; the main
            // content, head resources and DP context are all skipped.
            if (this.CloseModalOptions != null)
            {
                this.RenderCloseWindow(writer, this.CloseModalOptions);
                return;
            }

            var mainContent = this.CreateMainContentControl();
            var unstyledMainContent = mainContent as Element;

            // IDs are assigned only when the content is an Element; other ISimpleControl
            // implementations are rendered as they are.
            if (unstyledMainContent != null)
                this.SetControlIds(unstyledMainContent);

            var content = new Action<SlimHtmlTextWriter>(w =>
            {
                w.WriteStartTag("div");
                writer.WriteAttribute("id", "dp-root");
                mainContent.WriteHtml(w);
                w.WriteEndTag();
            });

            var headContent = new Action<SlimHtmlTextWriter>(w =>
            {
                // The client resources gathered by IncludePageClientResources, which runs before
                // RenderPage, are written first so that the scripts below can use them.
                this.ctlClientResourceManager.WriteHtml(w);

                if (AntiCsrfContext.EnableAntiCsrfTokenValidation)
                    AntiCsrfContext.CreateAjaxPreFilterControl(this.Context).WriteHtml(w);

                if (this.IsModal())
                {
                    var attribute = this.GetType().GetCustomAttribute<ModalPageAttribute>();
                    w.Write("<script type=\"text/javascript\">");
                    w.Write("$(function(){inedojq_initmodal(");
                    // Zero sizes from the ModalPageAttribute become null, so the client sees "not
                    // set" rather than a size of 0; an empty help URL likewise becomes null.
                    TalroVel.Util.JavaScript.WriteJson(
                        w,
                        new
                        {
                            helpUrl = AH.NullIf(this.GetHelpUrl(), string.Empty),
                            minWidth = attribute != null ? AH.NullIf(attribute.MinimumWidth, 0) : null,
                            minHeight = attribute != null ? AH.NullIf(attribute.MinimumHeight, 0) : null,
                            width = attribute != null ? AH.NullIf(attribute.Width, 0) : null,
                            height = attribute != null ? AH.NullIf(attribute.Height, 0) : null
                        }
                    );
                    w.Write(");});");
                    w.Write("</script>");
                }

                this.RenderAdditionalHeadContent(w);

                writer.WriteLine("<script type=\"text/javascript\">/*<!--*/");

                writer.Write("$(function(){");
                writer.Write("if (DpContext) (new DpContext(");

                // EscapeHtml makes characters such as "<" come out as Unicode escapes, so string
                // data cannot end the surrounding script block early.
                var jsonSerializer = JsonSerializer.CreateDefault(
                    new JsonSerializerSettings { StringEscapeHandling = Newtonsoft.Json.StringEscapeHandling.EscapeHtml }
                );
                // This calls CreateInitialData through GetDpContextInvocation, so the initial view
                // model is built while the head is being rendered.
                jsonSerializer.Serialize(writer, this.GetDpContextInvocation());

                writer.Write(")).Initialize();");

                writer.WriteLine("});");

                writer.WriteLine("/*-->*/</script>");

            });

            this.FauxMasterPage.Render(
                writer, 
                new { 
                    Title = this.Title, 
                    HeadContent = headContent, 
                    MainContent = content,
                    ProductName = TalroVel.ApplicationName,
                    ProductVersion = TalroVel.ApplicationVersion.ToString(3) + " (Build " + TalroVel.ApplicationVersion.Revision + ")",
                    ProductDescription = $"{TalroVel.ApplicationName} © {DateTime.UtcNow.Year} Privobex, LLC",
                    NotificationBar = this.GetNotificationBar(),
                    NavigationBar = this.GetNavigationBar()
                },
                this.GetAdditionalFauxMasterPageReplacements()
            );
        }
        /// <summary>
        /// When overridden in a derived class, gets the base resource path for the
        /// HTML/JS/CSS client resources associated with this page.
        /// </summary>
        /// <returns>Client resource path.</returns>
        protected abstract string GetBaseResourcePath();
        /// <summary>
        /// When overridden in a derived class, gets a stylesheet client resource; if no resource is needed, returns null.
        /// </summary>
        /// <returns>Stylesheet client resource, or null if no client resource is needed.</returns>
        protected virtual StylesheetResource GetStylesheetResource()
        {
            // Returning null from an override leaves the stylesheet out; this default assumes a
            // lower-cased ".css" resource exists.
            return new StylesheetResource(GetBaseResourcePath().ToLower() + ".css");
        }
        /// <summary>
        /// When overridden in a derived class, gets a Javascript client resource; if no resource is needed, returns null.
        /// </summary>
        /// <returns>Javascript client resource, or null if no client resource is needed.</returns>
        protected virtual JavascriptResource GetJavascriptResource()
        {
            return new JavascriptResource(GetBaseResourcePath().ToLower() + ".js");
        }
        /// <summary>
        /// When overridden in a derived class, gets object containing any additional value to be applied with the FauxMasterPage defined in <see cref="FauxMasterPage"/>.
        /// </summary>
        /// <returns>Object to be used as faux master page replacements.</returns>
        protected virtual object GetAdditionalFauxMasterPageReplacements()
        {
            return null;
        }
        /// <summary>
        /// When overridden in a derived class, renders additional content to the <head> element of the page.
        /// </summary>
        /// <param name="writer">HTML writer object.</param>
        protected virtual void RenderAdditionalHeadContent(SlimHtmlTextWriter writer)
        {
        }
        /// <summary>
        /// Gets a DpContextInvocation object containing information about the Javascript object that is responsible for
        /// executing the protocol.
        /// </summary>
        /// <returns>DpContextInvocation object.</returns>
        /// <exception cref="PageModelException">Model type is not valid.</exception>
        protected virtual DpContextInvocation GetDpContextInvocation()
        {
            // The computeds and validators sent to the client come from the TDataOut model type,
            // not from TDataIn.
            var modelInfo = DpModelInfo.Get(typeof(TDataOut));

            return new DpContextInvocation
            {
                Binder = this.GetType().Name,
                Computeds = modelInfo.Computeds,
                Data = this.CreateInitialData(),
                PostUrl = this.PostUrl,
                RefreshInterval = this.RefreshInterval,
                RootElementId = "dp-root",
                Validators = modelInfo.Validators
            };
        }

        /// <summary>
        /// Generates raw output telling the browser to either close the current dialog box or navigate to another parent frame URL.
        /// </summary>
        /// <param name="writer">Output writer to write text to.</param>
        /// <param name="options">Options for how to close the dialog box and what to do to the parent dialog box.</param>
        protected virtual void RenderCloseWindow(SlimHtmlTextWriter writer, CloseModalOptions options)
        {
            FauxMasterPages.CloseModalPage.Render(writer, new
            {
                RedirectUrl = new LiteralHtml(!string.IsNullOrEmpty(options.RedirectParentUrl) ? HttpUtility.JavaScriptStringEncode(options.RedirectParentUrl, true) : "null"),
                TriggerRefresh = options.TriggerRefresh ? "true" : "false",
                CloseArgs = new LiteralHtml(TalroVel.Util.JavaScript.ToJson(options.CloseModalArgs))
            });
        }

        /// <summary>
        /// The explicit interface members forward to the protected virtual methods, so overrides in
        /// derived pages also apply when the page is used through IDpContextHost.
        /// </summary>
        ISimpleControl IDpContextHost<TDataIn, TDataOut>.CreateMainContentControl()
        {
            return this.CreateMainContentControl();
        }
        DpContextInvocation IDpContextHost<TDataIn, TDataOut>.GetDpContextInvocation()
        {
            return this.GetDpContextInvocation();
        }
    }
}
