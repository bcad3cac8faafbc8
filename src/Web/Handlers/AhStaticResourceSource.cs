/*
 * Immutable record bundling an assembly, an optional root path and a boolean flag that defaults to
 * false.
 */
using System.Reflection;

namespace Privobex.Web.Handlers;

public sealed record AhStaticResourceSource(Assembly Assembly, string? RootPath = null, bool DoNotThrow404 = false);
