/*
 * Base for server-rendered DP controls, each rendered as a div that must have an ID. Subclasses
 * name a base resource path. From that path come the script, the style sheet and the HTML template
 * embedded in the assembly. Rendering writes the element, fills its body with the template text
 * and appends a script that hands a serialized DpContextInvocation to the client DpContext once
 * the document is ready. Initialize is reached through InitializeAsync when the page initializes,
 * and subclasses also call it before handling a request.
 */
using System;
using System.IO;
using System.Reflection;
using System.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.PageFree;
using Newtonsoft.Json;

namespace Privobex.Web.DP
{
    public abstract class DpControlBase : Element
    {
        /// <summary>
        /// Used only to open the embedded HTML template.
        /// </summary>
        private ClientResourceManager resourceManager;

        internal DpControlBase(ClientResourceManager resourceManager) : base("div")
        {
            if (resourceManager == null)
                throw new ArgumentNullException(nameof(resourceManager));

            // The ID is required because the startup payload sends it as RootElementId.
            this.IsIdRequired = true;
            this.resourceManager = resourceManager;
        }

        /// <summary>
        /// The URL to use when performing postback for this control. Ex: POST /path/to/page.aspx
        /// </summary>
        public string PostUrl { get; set; }
        /// <summary>
        /// The URL to redirect to on a successful call.
        /// </summary>
        public string RedirectUrl { get; set; }
        /// <summary>
        /// Null by default. A subclass returns an interval that is passed to the client unchanged.
        /// </summary>
        public virtual int? RefreshInterval => null;
        public CloseModalOptions CloseModalOptions { get; set; }
        /// <summary>
        /// Gets the context of the request that the page holding this control serves.
        /// </summary>
        public AhHttpContext Context => this.Page?.Context ?? AhHttpContext.Current;

        /// <summary>
        /// Called when the page initializes its controls, and before a request is processed.
        /// </summary>
        protected virtual void Initialize()
        {
        }
        /// <summary>
        /// Runs the subclass hook first, then the base initialization.
        /// </summary>
        protected internal override Task InitializeAsync()
        {
            this.Initialize();
            return base.InitializeAsync();
        }

        protected abstract string GetBaseResourcePath();
        public abstract void ProcessRequest(AhHttpContext context);
        public abstract DpContextInvocation GetDpContextInvocation();

        protected virtual StylesheetResource GetStylesheetResource()
        {
            // The path is lowercased for script and style sheet, but GetHtmlStream uses it as
            // given. Example: "Controls/MyCtl" gives "controls/myctl.js" and
            // "Controls/MyCtl.html".
            return new StylesheetResource(this.GetBaseResourcePath().ToLower() + ".css");
        }

        protected virtual JavascriptResource GetJavascriptResource()
        {
            return new JavascriptResource(this.GetBaseResourcePath().ToLower() + ".js");
        }

        /// <summary>
        /// The DP runtime and the control's own script and style sheet, as a DP page includes them.
        /// </summary>
        protected override IEnumerable<ClientResource> GetClientResources()
        {
            // The DP runtime is yielded first so it comes ahead of the control's own script. An
            // override that returns null leaves its resource out.
            yield return TalroVelWebCR.DP;

            var javaScriptResource = this.GetJavascriptResource();
            if (javaScriptResource != null)
                yield return javaScriptResource;

            var cssResource = this.GetStylesheetResource();
            if (cssResource != null)
                yield return cssResource;
        }

        protected virtual Stream GetHtmlStream()
        {
            // Reads the template from the assembly that declares the concrete control type, not
            // this base assembly.
            return new ClientResource(this.GetType().Assembly, this.GetBaseResourcePath() + ".html").Open(this.resourceManager);
        }

        protected override void WriteHtml(SlimHtmlTextWriter writer)
        {
            // The startup script is written after the element's own markup.
            base.WriteHtml(writer);

            writer.Write("<script type=\"text/javascript\">/*<!--*/");
            writer.Write("$(function(){");
                // The DpContext check skips startup when the runtime script is not present.
                writer.Write("if (DpContext) (new DpContext(");

                var invocation = this.GetDpContextInvocation();

                // EscapeHtml writes HTML-significant characters as unicode escapes, so string data
                // such as "</script>" cannot end the inline script block.
                var serializer = JsonSerializer.CreateDefault(new JsonSerializerSettings
                {
                    StringEscapeHandling = StringEscapeHandling.EscapeHtml
                });
                serializer.Serialize(writer, invocation);

                writer.Write(")).Initialize();");
            writer.Write("});");
            writer.Write("/*-->*/</script>");
        }
        /// <summary>
        /// The template is read as UTF-8 and written unchanged as the element's content.
        /// </summary>
        protected override void WriteInnerHtml(SlimHtmlTextWriter writer)
        {
            using (var htmlStream = this.GetHtmlStream())
            using (var htmlReader = new StreamReader(htmlStream, TalroVel.UTF8Encoding))
                writer.Write(htmlReader.ReadToEnd());
        }

        public virtual ISimpleControl CreateMainContentControl() => this;

        protected static void CopyProperties<TSource, TTarget>(TSource source, TTarget target)
            where TTarget : TSource
        {
            // Copies each public property of the source's runtime type onto target. Every such
            // property must be writable.
            var properties = source.GetType().GetProperties();
            foreach (var prop in properties)
                prop.SetValue(target, prop.GetValue(source));
        }
    }
}
