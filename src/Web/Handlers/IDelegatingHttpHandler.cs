using System.Reflection;

namespace Privobex.Web.Handlers;

/// <summary>
/// A handler that runs a method; gives the method, so its attributes can be read.
/// </summary>
public interface IDelegatingHttpHandler
{
    MethodInfo Method { get; }
}
