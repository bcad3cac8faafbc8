/*
 * Thin wrapper over one HttpContext. Server, Request and Response are read through that context on
 * each access rather than stored separately.
 */
namespace System.Web
{
    public sealed class HttpApplication
    {
        internal HttpApplication(HttpContext context)
        {
            this.Context = context;
        }

        public HttpServerUtility Server => this.Context.Server;
        public HttpContext Context { get; }
        public HttpRequest Request => this.Context.Request;
        public HttpResponse Response => this.Context.Response;
    }
}
