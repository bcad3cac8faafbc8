/*
 * Base class for handlers that implement only the task-based request method.
 */
using System.Threading.Tasks;

namespace System.Web
{
    public abstract class HttpTaskAsyncHandler : IHttpAsyncHandler
    {
        public abstract Task ProcessRequestAsync(HttpContext context);
    }
}
