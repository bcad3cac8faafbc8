/*
 * Wraps another async handler so that, for the span of one request, a CallContextWrapper around
 * the HttpContext is held in the logical call context, which flows into async work started from
 * the request. The value is set before the wrapped Begin call and cleared in a finally block after
 * End, even if End throws.
 */
using System;
using System.Runtime.Remoting.Messaging;
using System.Web;

namespace Privobex.Web.Handlers
{
    public sealed class AsyncHandlerWrapper : IHttpAsyncHandler
    {
        private readonly IHttpAsyncHandler wrapped;

        public AsyncHandlerWrapper(IHttpAsyncHandler wrapped)
        {
            this.wrapped = wrapped;
        }

        bool IHttpHandler.IsReusable => false;

        public IAsyncResult BeginProcessRequest(HttpContext context, AsyncCallback cb, object extraData)
        {
            CallContext.LogicalSetData("HttpContextThatWorksOnLinux", new CallContextWrapper(context));
            return this.wrapped.BeginProcessRequest(context, cb, extraData);
        }

        public void EndProcessRequest(IAsyncResult result)
        {
            try
            {
                this.wrapped.EndProcessRequest(result);
            }
            finally
            {
                CallContext.LogicalSetData("HttpContextThatWorksOnLinux", null);
            }
        }

        void IHttpHandler.ProcessRequest(HttpContext context)
        {
            // Only the asynchronous Begin/End pair is supported, so the synchronous entry point
            // throws.
            throw new NotSupportedException();
        }
    }
}
