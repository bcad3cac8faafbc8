namespace Privobex.Web.Handlers
{
    /// <summary>
    /// Searches for a handler based on request parameters
    /// </summary>
    /// <param name="args">Request parameters</param>
    /// <returns>The handler's path</returns>
    public delegate string SearchDelegate(GetHandlerParams args);
}
