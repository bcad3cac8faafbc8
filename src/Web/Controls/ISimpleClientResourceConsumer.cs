/*
 * Lets a simple control supply, as a sequence, the client resources it uses.
 */
using System.Collections.Generic;
using Privobex.Web.ClientResources;

namespace Privobex.Web.Controls
{
    public interface ISimpleClientResourceConsumer : ISimpleControl
    {
        IEnumerable<ClientResource> GetClientResources();
    }
}
