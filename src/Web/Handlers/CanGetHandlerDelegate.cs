using System;

namespace Privobex.Web.Handlers
{
    /// <summary>
    /// Delegate that indiciates whether a handler can be returned or not
    /// </summary>
    /// <param name="args"></param>
    /// <returns>If true, a handler can be returned, if false, GetHandlerDelegate will not be called</returns>
    public delegate bool CanGetHandlerDelegate(GetHandlerParams args);
}
