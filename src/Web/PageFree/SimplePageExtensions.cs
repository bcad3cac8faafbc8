using System.ComponentModel;
using System.IO;
using System.Reflection;
using static Privobex.TalroVel.Util;
namespace Privobex.Web.PageFree
{
    /// <summary>
    /// Provides extension methods for the <see cref="SimplePage"/> class.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static class SimplePageExtensions
    {
        /// <summary>
        /// Redirects to the new URL and completes the request.
        /// </summary>
        /// <param name="page">The page instance.</param>
        /// <param name="url">Protocol-relative URL to redirect to.</param>
        public static void RedirectAndCompleteRequest(this SimplePageBase page, string url)
        {
            page.Context.Response.Redirect(url);
        }
        /// <summary>
        /// Redirects to the new URL with the status code set to MOVED PERMANENT (301) and completes the request.
        /// </summary>
        /// <param name="page">The page instance.</param>
        /// <param name="url">Protocol-relative URL to redirect to.</param>
        public static void RedirectPermanentAndCompleteRequest(this SimplePageBase page, string url)
        {
            page.Context.Response.RedirectPermanent(url);
        }

        /// <summary>
        /// Determines whether the current object is a modal page.
        /// </summary>
        /// <param name="page">The page instance.</param>
        /// <returns>True if the page type is marked as a modal page; otherwise false.</returns>
        public static bool IsModal(this SimplePageBase page)
        {
            return page.GetType().GetCustomAttribute<ModalPageAttribute>() != null;
        }

        /// <summary>
        /// Gets a value indicating whether the current page is being rendered partially.
        /// </summary>
        /// <param name="page">The page instance.</param>
        /// <returns>
        ///   <c>true</c> if this instance is partial render; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsPartialRender(this SimplePageBase page)
        {
            // A request is a partial render when it carries a non-empty ah-partialrender header.
            // With no Context, the result is false.
            return page.Context != null && !string.IsNullOrEmpty(page.Context.Request.Headers["ah-partialrender"]);
        }
        /// <summary>
        /// Sends a command to close the modal window.
        /// </summary>
        /// <param name="page">The page instance.</param>
        public static void CloseModalWindow(this SimplePageBase page)
        {
            // The options object is created only when it is missing, so values set by an earlier
            // call are kept.
            if (page.CloseModalOptions == null) page.CloseModalOptions = new CloseModalOptions();
        }
        /// <summary>
        /// Sends a command to close the modal window.
        /// </summary>
        /// <param name="page">The page instance.</param>
        /// <param name="triggerRefresh">Whether closing the modal reloads the page.</param>
        public static void CloseModalWindow(this SimplePageBase page, bool triggerRefresh)
        {
            // The options object is reused if it already exists, so only TriggerRefresh is
            // overwritten.
            if (page.CloseModalOptions == null) page.CloseModalOptions = new CloseModalOptions();
            page.CloseModalOptions.TriggerRefresh = triggerRefresh;
        }
        /// <summary>
        /// Sends a command to close the modal window.
        /// </summary>
        /// <param name="page">The page instance.</param>
        /// <param name="parentUrl">URL to load into the non-modal window (closing the modal will redirect to this page).</param>
        public static void CloseModalWindow(this SimplePageBase page, string parentUrl)
        {
            // The options object is reused if it already exists, so only RedirectParentUrl is
            // overwritten.
            if (page.CloseModalOptions == null) page.CloseModalOptions = new CloseModalOptions();
            page.CloseModalOptions.RedirectParentUrl = parentUrl;
        }
        /// <summary>
        /// Closes the modal window and returns generic object args.
        /// </summary>
        /// <param name="page">The page instance.</param>
        /// <param name="args">A custom argument to pass to the parent modal page.</param>
        public static void CloseModalWindowWithArgs(this SimplePageBase page, object args)
        {
            if (page.CloseModalOptions == null) page.CloseModalOptions = new CloseModalOptions();
            // Refresh is forced off so the parent receives the args rather than reloading.
            page.CloseModalOptions.TriggerRefresh = false;
            page.CloseModalOptions.CloseModalArgs = args;
        }

        /// <summary>
        /// Main modal page injector -- injects what's needed for the current page, if need be.
        /// </summary>
        /// <param name="page">The page instance.</param>
        /// <param name="w">The text writer to write to.</param>
        public static void WriteInitModal(this SimplePageBase page, TextWriter w)
        {
            // Pages without ModalPageAttribute still get the init call, with every size set to
            // null.
            var attr = page.GetType().GetCustomAttribute<ModalPageAttribute>();

            // This writes a script call, inedojq_initmodal({...});, whose argument is a JSON
            // object.
            w.Write("inedojq_initmodal(");
            JavaScript.WriteJson(
                w,
                new
                {
                    helpUri = AH.NullIf(page.GetHelpUrl(), string.Empty),
                    minWidth = attr == null ? null : AH.NullIf(attr.MinimumWidth, 0),
                    minHeight = attr == null ? null : AH.NullIf(attr.MinimumHeight, 0),
                    modalWidth = attr == null ? null : AH.NullIf(attr.Width, 0),
                    modalHeight = attr == null ? null : AH.NullIf(attr.Height, 0)
                }
            );

            w.Write(");");
        }
    }
}
