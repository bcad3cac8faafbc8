/*
 * Builds an ASP.NET page base that lays out head, optional navigation menus and a form inside one
 * of three shared HTML templates (FauxMasterPage) and renders the result. The constructor loads
 * the templates and the assembly version once into static fields and builds the per-page control
 * tree. Render then picks a template: the close-modal one after a CloseModalWindow call, otherwise
 * a full or partial render. Subclasses plug in menus, template loading and replacement values
 * through virtual members.
 */
using System;
using System.CodeDom.Compiler;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Privobex.Web.ClientResources;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.Web.Controls
{
    [Undisclosed]
    public abstract class PrivobexPageBase : PageBase, IClientResourceManagerHost
    {
        /// <summary>
        /// Lock object that makes the one-time static setup in the constructor run under mutual
        /// exclusion across concurrent requests.
        /// </summary>
        private static readonly object box = new object();

        /// <summary>
        /// Shared by every page instance; loaded by the first page constructed, so later
        /// subclasses' Load overrides are never called.
        /// </summary>
        private static FauxMasterPage closeModalFauxMasterPage;
        private static FauxMasterPage nonModalFauxMasterPage;
        private static FauxMasterPage modalFauxMasterPage;

        private static string appRelease;
        private static int appBuild;

        /// <summary>
        /// Per-instance controls; the head control and form are created here so
        /// InitializeLayoutContentControls can add them during construction.
        /// </summary>
        private ClientResourceManager ctlClientResourceManager = new ClientResourceManager();
        private HtmlHead ctlHeadContent = new HtmlHead();
        private Control ctlAdditionalHeadContent = new Control();
        private Control ctlHeaderNavigationMenu;
        private Control ctlMainNavigationMenu;
        private HtmlForm ctlMainContent = new HtmlForm();

        private bool renderWindowClosed;
        private bool triggerRefresh;
        private string redirectParentUrl;

        public PrivobexPageBase()
        {
            // Only the null check on closeModalFauxMasterPage guards all five static assignments,
            // so they are set together inside this block.
            lock (box)
            {
                if (closeModalFauxMasterPage == null)
                {
                    closeModalFauxMasterPage = this.LoadCloseModalFauxMasterPage();
                    nonModalFauxMasterPage = this.LoadNonModalFauxMasterPage();
                    modalFauxMasterPage = this.LoadModalFauxMasterPage();

                    appRelease = this.GetType().Assembly.GetName().Version.ToString(3);
                    appBuild = this.GetType().Assembly.GetName().Version.Revision;
                }
            }

            // Title comes from PageTitleAttribute on the concrete type; without it Title is left
            // unchanged.
            var pageTitleAttr = this.GetType().GetCustomAttribute<PageTitleAttribute>();
            if (pageTitleAttr != null)
                this.Title = pageTitleAttr.Title;

            // This is a virtual call from the constructor, so an override runs before the
            // subclass's own constructor body and field initializers of that subclass are already
            // set but its constructor logic is not.
            this.InitializeLayoutContentControls();

            this.ClientTarget = "uplevel";

            // Receives the page and the current context so HTTP arguments can be applied to the
            // instance during construction.
            HttpArgumentProvider.InitializeArguments(this, this.Context);

            this.AppRelativeVirtualPath = HttpContext.Current.Request.AppRelativeCurrentExecutionFilePath;
        }

        public abstract ResourceVersion TargetClientResourceVersion { get; }

        protected virtual void InitializeLayoutContentControls()
        {
            this.ctlHeadContent.Controls.AddLiteral("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" />");
            this.ctlHeadContent.Controls.AddLiteral("<link rel=\"icon\" type=\"image/x-icon\" href=\"/Resources/Images/favicon.ico\" />");
            // The client resource manager is placed in the head before the additional head
            // content, so included resources come ahead of anything added through
            // AdditionalHeadContent.
            this.ctlHeadContent.Controls.Add(this.ctlClientResourceManager, this.ctlAdditionalHeadContent);
            this.Controls.Add(this.ctlHeadContent);

            // A null menu is simply not added to the tree, and the template then receives null for
            // that slot.
            this.ctlHeaderNavigationMenu = this.CreateHeaderNavigationMenu();
            if (this.ctlHeaderNavigationMenu != null)
                this.Controls.Add(this.ctlHeaderNavigationMenu);

            this.ctlMainNavigationMenu = this.CreateMainNavigationMenu();
            if (this.ctlMainNavigationMenu != null)
                this.Controls.Add(this.ctlMainNavigationMenu);

            this.Controls.Add(this.ctlMainContent);
        }

        protected virtual Control CreateHeaderNavigationMenu() => null;
        protected virtual Control CreateMainNavigationMenu() => null;

        protected ControlCollection AdditionalHeadContent => this.ctlAdditionalHeadContent.Controls;
        protected ControlCollection MainContent => this.ctlMainContent.Controls;

        /// <summary>
        /// A page counts as modal when its type carries ModalPageAttribute; subclasses may override
        /// this.
        /// </summary>
        protected virtual bool IsModal => this.GetType().GetCustomAttribute<ModalPageAttribute>() != null;

        protected virtual FauxMasterPage LoadCloseModalFauxMasterPage() => FauxMasterPage.LoadResource(this.GetType().Assembly, "CloseModalPage.html");
        protected virtual FauxMasterPage LoadNonModalFauxMasterPage() => FauxMasterPage.LoadResource(this.GetType().Assembly, "NonModalPage.html");
        protected virtual FauxMasterPage LoadModalFauxMasterPage() => FauxMasterPage.LoadResource(this.GetType().Assembly, "ModalPage.html");

        public void IncludeClientResource(IClientResource script)
        {
            // The target version is read from the abstract property only on the first include;
            // later includes keep that first value.
            if (this.ctlClientResourceManager.TargetVersion == null)
                this.ctlClientResourceManager.TargetVersion = this.TargetClientResourceVersion;

            this.ctlClientResourceManager.IncludeClientResource(script);
        }

        /// <summary>
        /// Closes a modal window - Use ONLY on page postbacks.
        /// </summary>
        protected void CloseModalWindow()
        {
            this.renderWindowClosed = true;
        }

        /// <summary>
        /// Closes a modal window - Use ONLY on page postbacks.
        /// </summary>
        /// <param name="triggerRefresh">True to triger a page refresh, otherwise False</param>
        protected void CloseModalWindow(bool triggerRefresh)
        {
            this.triggerRefresh = triggerRefresh;
            this.renderWindowClosed = true;
        }

        /// <summary>
        /// Closes a modal window and redirects the parent pages to that URL - Use ONLY on page postbacks.
        /// </summary>
        /// <param name="parentUrl">URL to redirect the parent window to</param>
        protected void CloseModalWindow(string parentUrl)
        {
            // triggerRefresh keeps its earlier value here, false unless another overload set it.
            this.renderWindowClosed = true;
            this.redirectParentUrl = parentUrl;
        }

        /// <summary>
        /// Only the flags set by CloseModalWindow decide the close path; in that case no normal
        /// page content is written.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            if (this.renderWindowClosed)
            {
                closeModalFauxMasterPage.Render(
                    writer,
                    new
                    {
                        IsFullReload = string.IsNullOrWhiteSpace(this.redirectParentUrl) ? "true" : "false",
                        TriggerRefresh = this.triggerRefresh ? "true" : "false",
                        UpdateParentLocation = new LiteralControl(
                            HttpUtility.HtmlAttributeEncode(
                                HttpUtility.JavaScriptStringEncode(this.redirectParentUrl, true)
                            )
                        )
                    }
                );

                return;
            }

            // A non-empty inedojq-partialrender request header selects partial rendering of the
            // target it names; otherwise the whole page is rendered.
            var jqRenderTarget = Request.Headers["inedojq-partialrender"];
            if (string.IsNullOrEmpty(jqRenderTarget))
                this.FullRender(writer);
            else
                this.PartialRender(writer, jqRenderTarget);
        }

        protected override void FullRender(HtmlTextWriter writer)
        {
            if (!this.IsModal)
                this.FullRenderNonModal(writer);
            else
                this.FullRenderModal(writer);
        }
        protected virtual void FullRenderNonModal(HtmlTextWriter writer)
        {
            nonModalFauxMasterPage.Render(writer, this.GetNonModalFauxMasterPageReplacements());
        }
        protected virtual object GetNonModalFauxMasterPageReplacements()
        {
            // Property names of this anonymous object are the values handed to the non-modal
            // template; CurrentYear uses UTC, so near midnight on 31 December it can differ from
            // local time.
            return new
            {
                Title = this.Title,
                HeadContentControl = this.ctlHeadContent,
                AdditionalHeadContentControl = this.ctlAdditionalHeadContent,
                HeaderNavigationMenu = this.ctlHeaderNavigationMenu,
                MainNavigationMenu = this.ctlMainNavigationMenu,
                MainContentControl = this.ctlMainContent,

                AppRelease = appRelease,
                AppBuild = appBuild,
                CurrentYear = DateTime.UtcNow.Year
            };
        }
        protected virtual void FullRenderModal(HtmlTextWriter writer)
        {
            modalFauxMasterPage.Render(writer, this.GetModalFauxMasterPageReplacements());
        }
        protected virtual object GetModalFauxMasterPageReplacements()
        {
            // The modal template receives no menus or version values, only title, head and main
            // content.
            return new
            {
                Title = this.Title,
                HeadContentControl = this.ctlHeadContent,
                AdditionalHeadContentControl = this.ctlAdditionalHeadContent,
                MainContentControl = this.ctlMainContent
            };
        }
    }
}
