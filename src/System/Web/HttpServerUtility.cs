/*
 * Server helpers bound to one context. MapPath resolves paths under the content root, while
 * Transfer and ClearError only record a handler or a flag on the context.
 */
using Microsoft.Extensions.DependencyInjection;

namespace System.Web
{
    public sealed class HttpServerUtility
    {
        internal HttpServerUtility(HttpContext context)
        {
            this.Context = context ?? throw new ArgumentNullException(nameof(context));
        }

        public HttpContext Context { get; }

        /// <summary>
        /// With content root /app, "/img/a.png" becomes /app/img/a.png on a '/' separator system.
        /// Returns null when no content root is found.
        /// </summary>
        public string MapPath(string path)
        {
            var env = Context.NativeContext.RequestServices.GetService<Microsoft.AspNetCore.Hosting.IWebHostEnvironment>();
            var contentRoot = env?.ContentRootPath;
            if (string.IsNullOrEmpty(contentRoot))
                return null;

            return IO.Path.Combine(contentRoot, path.TrimStart('/').Replace('/', IO.Path.DirectorySeparatorChar));
        }

        public void Transfer(IHttpHandler handler, bool preserveForm)
        {
            this.Context.TransferTarget = handler;
        }

        public void ClearError()
        {
            this.Context.ErrorHandled = true;
        }
    }
}
