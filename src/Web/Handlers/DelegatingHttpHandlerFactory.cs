/*
 * Handler factory that packs the context, request type, URL and translated path into
 * GetHandlerParams and asks a delegate for the handler.
 */
using System;

namespace Privobex.Web.Handlers
{
    internal sealed class DelegatingHttpHandlerFactory : IHttpHandlerFactory
    {
        private GetHandlerDelegate getHandler;

        public DelegatingHttpHandlerFactory(GetHandlerDelegate getHandler)
        {
            if (getHandler == null)
                throw new ArgumentNullException(nameof(getHandler));

            this.getHandler = getHandler;
        }

        IHttpAsyncHandler IHttpHandlerFactory.GetHandler(AhHttpContext context, string requestType, string url, string pathTranslated)
        {
            return this.getHandler(new GetHandlerParams(context, requestType, url, pathTranslated));
        }

        /// <summary>
        /// No per-handler state is kept, so releasing a handler has nothing to do.
        /// </summary>
        public void ReleaseHandler(IHttpAsyncHandler handler)
        {
        }
    }
}
