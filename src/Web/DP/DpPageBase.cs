/*
 * Base for handler pages in the DP model. Each page owns a client resource manager rooted at
 * "/resources", which maps paths to disk through the page's context. Pages add resources to it,
 * and it is exposed to page infrastructure through IPrivobexPage. Errors are rethrown as
 * DpException for POST requests and as HttpException otherwise. The navigation bar, notification
 * bar and help URL are null unless overridden.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Handlers;
using Privobex.Web.PageFree;
using Newtonsoft.Json;

namespace Privobex.Web.DP
{
    public abstract class DpPageBase : SimpleHandler, IPrivobexPage, IClientResourceHost
    {
        internal DpPageBase()
        {
            // The constructor runs before Context is assigned, so path mapping goes through
            // MapDiskPath.
            this.ctlClientResourceManager = new ClientResourceManager("/resources", this.MapDiskPath);
        }

        public void IncludeClientResource(ClientResource script)
        {
            ctlClientResourceManager.IncludeClientResource(script);
        }

        /// <summary>
        /// Gets or sets the context used for this invocation.
        /// </summary>
        public AhHttpContext Context { get; internal set; }
        public CloseModalOptions CloseModalOptions { get; set; }
        public virtual ISimpleControl GetNavigationBar() { return null; }
        public virtual ISimpleControl GetNotificationBar() { return null; }

        /// <summary>
        /// Sealed so page subclasses keep the handler's response type and encoding.
        /// </summary>
        protected sealed override string ResponseContentType => base.ResponseContentType;
        protected sealed override Encoding ResponseContentEncoding => base.ResponseContentEncoding;
        ClientResourceManager IPrivobexPage.ClientResourceManager => this.ctlClientResourceManager;

        private string MapDiskPath(string path)
        {
            // Falls back to the current request's context when no context has been assigned yet, for
            // example during construction.
            return (this.Context ?? AhHttpContext.Current).Server.MapPath(path);
        }

        /// <summary>
        /// Internal so code in the same assembly can reach the manager without the interface.
        /// </summary>
        internal readonly ClientResourceManager ctlClientResourceManager;

        public virtual string GetHelpUrl() { return null; }

        /// <summary>
        /// Gets a value indicating whether the page is marked as a modal page.
        /// </summary>
        public bool IsModal() => this.GetType().IsDefined(typeof(ModalPageAttribute), true);

        /// <summary>
        /// Shorthand for building a named argument pair.
        /// </summary>
        protected static KeyValuePair<string, object> Arg(string name, object value)
        {
            return new KeyValuePair<string, object>(name, value);
        }

        /// <summary>
        /// The method only rethrows. POST requests get DpException, which keeps the original
        /// message and inner exception. Other methods get a plain HttpException with the same
        /// message.
        /// </summary>
        protected override void ProcessError(AhHttpContext context, Exception ex)
        {
            if (string.Equals(context.Request.HttpMethod, "POST", StringComparison.OrdinalIgnoreCase))
                throw new DpException(ex);
            else
                throw new HttpException(ex.Message, ex);
        }

        /// <summary>
        /// Copies each public property of the source's runtime type onto target. Every such
        /// property must be writable.
        /// </summary>
        protected static void CopyProperties<TSource, TTarget>(TSource source, TTarget target)
            where TTarget : TSource
        {
            var properties = source.GetType().GetProperties();
            foreach (var prop in properties)
                prop.SetValue(target, prop.GetValue(source));
        }
    }
}
