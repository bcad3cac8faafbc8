namespace Privobex.Web.Handlers.Mapping
{
    /// <summary>
    /// Interface for a rule that uses request parameters to determine the handler to execute
    /// </summary>
    public interface IHandlerMappingRule
    {
        /// <summary>
        /// Indicates whether the parameters specified match a handler, and GetHandler can be called
        /// </summary>
        /// <param name="args">Request parameters</param>
        /// <returns>True if a handler should be executed, otherwise false</returns>
        bool CanGetHandler(GetHandlerParams args);
    }
}
