/*
 * Contract for supplying a handler for each request and taking it back afterward.
 */
namespace System.Web
{
    public interface IHttpHandlerFactory
    {
        IHttpHandler GetHandler(HttpContext context, string requestType, string url, string pathTranslated);
        void ReleaseHandler(IHttpHandler handler);
    }
}
