/*
 * Handler contract whose only working entry point is ProcessRequestAsync. The synchronous and
 * Begin/End members have default bodies that throw NotSupportedException.
 */
using System.Threading.Tasks;

namespace System.Web
{
    public interface IHttpAsyncHandler : IHttpHandler
    {
        Task ProcessRequestAsync(HttpContext context);

        void IHttpHandler.ProcessRequest(HttpContext context) => throw new NotSupportedException();
        IAsyncResult BeginProcessRequest(HttpContext context, AsyncCallback cb, object extraData) => throw new NotSupportedException();
        void EndProcessRequest(IAsyncResult result) => throw new NotSupportedException();
    }
}
