/*
 * A marker attribute that carries no data, may appear once on a class and is not inherited.
 */
namespace Privobex.Web.PageFree;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
public sealed class CanonicalRegexUrlAttribute : Attribute
{
    public CanonicalRegexUrlAttribute()
    {
    }
}
