/*
 * A marker attribute that carries no data and can be applied only to methods.
 */
namespace Privobex.Web.PageFree;

[AttributeUsage(AttributeTargets.Method)]
public sealed class GeneratedPageFreeHandlerAttribute : Attribute
{
    public GeneratedPageFreeHandlerAttribute()
    {
    }
}
