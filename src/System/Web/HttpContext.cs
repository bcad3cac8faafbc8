/*
 * Per-request context that wraps the native ASP.NET Core context. It builds the request, response
 * and server helpers once in its constructor and passes Items straight through to the native
 * context. Cache is a single static instance, so every context shares it across requests.
 * TransferTarget and ErrorHandled are set through HttpServerUtility.
 */
using System.Security.Principal;
using Privobex.Web;
using Microsoft.AspNetCore.Http.Features;

namespace System.Web
{
    public sealed class HttpContext
    {
        private static readonly Caching.Cache cache = new Caching.Cache("AhWebCache");

        internal HttpContext(Microsoft.AspNetCore.Http.HttpContext context)
        {
            this.NativeContext = context;
            this.Request = new HttpRequest(context.Request);
            this.Response = new HttpResponse(context.Response);
            this.Server = new HttpServerUtility(this);
            // User is copied once here, so assigning User later leaves the native context's User
            // unchanged.
            this.User = context.User;
        }

        public static HttpContext Current => PrivobexHttpContext.Current;

        public HttpRequest Request { get; }
        public HttpResponse Response { get; }
        public Collections.Generic.IDictionary<object, object> Items => this.NativeContext.Items;
        public IHttpHandler Handler { get; set; }
        public IPrincipal User { get; set; }
        public HttpServerUtility Server { get; }
        public Microsoft.AspNetCore.Http.HttpContext NativeContext { get; }
        public Exception Error { get; internal set; }
        public Caching.Cache Cache => cache;
        public HttpApplication ApplicationInstance { get; internal set; }
        internal IHttpHandler TransferTarget { get; set; }
        internal bool ErrorHandled { get; set; }

        /// <summary>
        /// Null targets are ignored. Any other target is handed to the native response, which
        /// disposes it when the request finishes.
        /// </summary>
        public void DisposeOnPipelineCompleted(IDisposable target)
        {
            if (target != null)
                this.Response.NativeResponse.RegisterForDispose(target);
        }
    }
}
