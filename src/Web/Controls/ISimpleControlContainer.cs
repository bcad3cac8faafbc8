/*
 * Exposes a container's child simple controls as an enumerable sequence.
 */
using System.Collections.Generic;

namespace Privobex.Web.Controls
{
    [Undisclosed]
    public interface ISimpleControlContainer
    {
        IEnumerable<ISimpleControl> GetChildControls();
    }
}
