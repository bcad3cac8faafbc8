/*
 * Marks a class, at most once, with a source type implementing IConfigTableSource; carries no
 * data.
 */
#nullable enable
using System;

namespace Privobex.Configuration
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ConfigTableAttribute<TSource> : Attribute
        where TSource : IConfigTableSource
    {
    }
}
