/*
 * Adds an awaitable ProcessValidPostAsync step to the simple post control contract.
 */
using System.Threading.Tasks;
using System.Web;
using Privobex.Web.ClientResources;

namespace Privobex.Web.Controls
{
    [Undisclosed]
    public interface ISimpleAsyncPostControl : ISimplePostControl
    {
        Task ProcessValidPostAsync();
    }
}
