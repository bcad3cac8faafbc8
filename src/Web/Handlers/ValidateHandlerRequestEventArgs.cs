/*
 * Event arguments carrying a request-processing delegate and the handler parameters of the
 * request, both fixed at construction.
 */
using System;

namespace Privobex.Web.Handlers
{
    public sealed class ValidateHandlerRequestEventArgs : EventArgs
    {
        public ValidateHandlerRequestEventArgs(ProcessRequestDelegate processRequest, GetHandlerParams getHandlerParams)
        {
            this.Delegate = processRequest;
            this.Params = getHandlerParams;
        }

        public ProcessRequestDelegate Delegate { get; private set; }
        public GetHandlerParams Params { get; private set; }
    }
}
