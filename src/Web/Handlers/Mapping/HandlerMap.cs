/*
 * Handler that pairs mapping rules with handlers. A request is answered by the first pair whose
 * rule accepts it and whose handler returns a non-null HTTP handler. Pairs are checked in the
 * order they were mapped, and the array is replaced copy-on-write under a lock, so lookups need no
 * lock.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace Privobex.Web.Handlers.Mapping
{
    internal sealed class HandlerMap : Handler
    {
        private MappedHandler[] mappedHandlers = new MappedHandler[0];
        private readonly object syncLock = new object();

        public void MapHandler(IHandlerMappingRule rule, Handler handler)
        {
            if (rule == null)
                throw new ArgumentNullException(nameof(rule));
            if (handler == null)
                throw new ArgumentNullException(nameof(handler));

            lock (this.syncLock)
            {
                // There is no duplicate check, so the same rule and handler can be mapped more
                // than once.
                var handlers = new MappedHandler[this.mappedHandlers.Length + 1];
                this.mappedHandlers.CopyTo(handlers, 0);
                handlers[handlers.Length - 1] = new MappedHandler
                {
                    Handler = handler,
                    Rule = rule
                };

                this.mappedHandlers = handlers;
            }
        }
        public override IHttpAsyncHandler GetHttpHandler(GetHandlerParams args)
        {
            // Reading the field once gives a fixed array even if MapHandler runs concurrently.
            var h = this.mappedHandlers;
            foreach (var handler in h)
            {
                if (handler.Rule.CanGetHandler(args))
                {
                    var httpHandler = handler.Handler.GetHttpHandler(args);
                    // A matching rule whose handler returns null does not end the search.
                    if (httpHandler != null)
                        return httpHandler;
                }
            }

            return null;
        }

        private struct MappedHandler
        {
            public Handler Handler;
            public IHandlerMappingRule Rule;
        }
    }
}
