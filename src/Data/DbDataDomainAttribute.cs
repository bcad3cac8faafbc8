#nullable enable
using System;

namespace Privobex.Data;

/// <summary>
/// Specifies that a type is used to create data domains for database communication.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
public sealed class DbDataDomainAttribute : Attribute
{
}
