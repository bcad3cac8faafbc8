/*
 * Handler wrapper that forwards a request to an inner handler only when a predicate delegate
 * accepts the request parameters.
 */
using System;
using System.Web;

namespace Privobex.Web.Handlers
{
    public sealed class ConditionalHandler : Handler
    {
        private Handler handler;
        private CanGetHandlerDelegate canGetHandler;
        
        public ConditionalHandler(CanGetHandlerDelegate canGetHandlerDelegate, Handler handler)
        {
            if (canGetHandlerDelegate == null)
                throw new ArgumentNullException("canGetHandlerDelegate");
            if (handler == null)
                throw new ArgumentNullException("handler");

            this.canGetHandler = canGetHandlerDelegate;
            this.handler = handler;
        }

        public override IHttpAsyncHandler GetHttpHandler(GetHandlerParams args)
        {
            // A null result means "not handled here", which lets a composite such as HandlerList
            // move on to its next handler.
            if (this.canGetHandler(args))
            {
                return handler.GetHttpHandler(args);
            }

            return null;
        }
    }
}
