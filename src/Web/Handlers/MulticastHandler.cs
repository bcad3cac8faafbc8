/*
 * Asks a subclass-supplied sequence of child handlers, in order, for an HTTP handler and returns
 * the first non-null one; later children are not consulted.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace Privobex.Web.Handlers
{
    public abstract class MulticastHandler : Handler
    {
        protected abstract IEnumerator<Handler> GetHandlersEnumerator(GetHandlerParams args);

        public sealed override IHttpAsyncHandler GetHttpHandler(GetHandlerParams args)
        {
            IEnumerator<Handler> e = this.GetHandlersEnumerator(args);

            // A null enumerator is an error, unlike an empty sequence.
            if (e == null)
                throw new InvalidOperationException("GetHandlersEnumerator() returned null");

            while (e.MoveNext())
            {
                IHttpAsyncHandler h = e.Current.GetHttpHandler(args);
                if (h != null)
                    return h;
            }

            // Reached when the sequence is empty or every child declines.
            return null;
        }
    }
}
