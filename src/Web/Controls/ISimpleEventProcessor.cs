using System.Threading.Tasks;

namespace Privobex.Web.Controls
{
    /// <summary>
    /// Combined interface of <see cref="ISimplePostControl"/> and <see cref="ISimpleControl"/>.
    /// </summary>
    public interface ISimpleEventProcessor : ISimplePostControl, ISimpleControl
    {
        /// <summary>
        /// Handles a named event together with its argument string, as posted by the client.
        /// </summary>
        Task ProcessEventAsync(string eventName, string eventArgument);
    }
}
