/*
 * Composite handler that asks its handlers in order and returns the first non-null HTTP handler.
 * The array is copy-on-write: an addition builds a new array under a lock and swaps the reference,
 * so lookups run without locking.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace Privobex.Web.Handlers
{
    internal sealed class HandlerList : Handler
    {
        private Handler[] handlers;
        private readonly object syncLock = new object();

        public HandlerList()
        {
            this.handlers = new Handler[0];
        }

        public HandlerList(IEnumerable<Handler> handlers)
        {
            if (handlers == null)
                throw new ArgumentNullException(nameof(handlers));

            // Both collection constructors copy their input, so later changes to the caller's
            // array or sequence do not affect the list.
            this.handlers = handlers.ToArray();
        }

        public HandlerList(params Handler[] handlers)
        {
            if (handlers == null)
                throw new ArgumentNullException(nameof(handlers));

            this.handlers = new Handler[handlers.Length];
            handlers.CopyTo(this.handlers, 0);
        }

        public void AddHandler(Handler handler)
        {
            if (handler == null)
                throw new ArgumentNullException(nameof(handler));

            lock (this.syncLock)
            {
                // Contains finds duplicates, so adding the same handler twice throws.
                if (this.handlers.Contains(handler))
                    throw new ArgumentException("Cannot add the same handler.");

                var r = new Handler[this.handlers.Length + 1];
                this.handlers.CopyTo(r, 0);
                r[r.Length - 1] = handler;
                this.handlers = r;
            }
        }

        public override IHttpAsyncHandler GetHttpHandler(GetHandlerParams args)
        {
            // The reference is read once, so a concurrent AddHandler cannot change the array being
            // iterated.
            var h = this.handlers;
            foreach (var h2 in h)
            {
                // Null entries, which the constructors can let in, are skipped.
                if (h2 != null)
                {
                    var handler = h2.GetHttpHandler(args);
                    if (handler != null)
                        return handler;
                }
            }

            return null;
        }
    }
}
