/*
 * Handler whose GetHttpHandler result comes from a delegate, or is built from a request-processing
 * delegate.
 */
using System;
using System.Web;

namespace Privobex.Web.Handlers
{
    public sealed class DelegatingHandler : Handler
    {
        private GetHandlerDelegate getHandler;

        public DelegatingHandler(GetHandlerDelegate getHandlerDelegate)
        {
            if (getHandlerDelegate == null)
                throw new ArgumentNullException(nameof(getHandlerDelegate));

            this.getHandler = getHandlerDelegate;
        }

        /// <summary>
        /// Each call creates a new DelegatingHttpHandler around the processing delegate, ignoring
        /// the request parameters.
        /// </summary>
        public DelegatingHandler(ProcessRequestDelegate processRequestDelegate, bool isReusable)
            : this((p) => new DelegatingHttpHandler(c => processRequestDelegate(c)))
        {
        }

        public override IHttpAsyncHandler GetHttpHandler(GetHandlerParams args)
        {
            return this.getHandler(args);
        }
    }
}
