/*
 * Default configuration type that the one-argument AbstractFactoryBase plugs in.
 */
using System;

namespace Privobex.Factories
{
    public sealed class DefaultFactoryTypeProvider : IFactoryTypeProvider
    {
        string IFactoryTypeProvider.GetFactoryTypeName(System.Type t)
        {
            throw new NotImplementedException();
        }
    }
}
