/*
 * Contract mapping a type to a factory type name, used as factory configuration.
 */
using System;

namespace Privobex.Factories
{
    public interface IFactoryTypeProvider
    {
        string GetFactoryTypeName(Type t);
    }

}
