/*
 * Synchronous handler contract. IsReusable is false unless an implementer overrides it.
 */
namespace System.Web
{
    public interface IHttpHandler
    {
        void ProcessRequest(HttpContext context);
        bool IsReusable => false;
    }
}
