/*
 * Marker attribute with no data, allowed once on a class or method and inherited by derived
 * classes.
 */
using System;

namespace Privobex.Web.Handlers;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true, AllowMultiple = false)]
public sealed class WriteExceptionsAsTextAttribute : Attribute
{
    public WriteExceptionsAsTextAttribute()
    {
    }
}
