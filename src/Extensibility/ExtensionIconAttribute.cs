/*
 * Attribute giving an icon URL, once per assembly or class.
 */
namespace Privobex.Extensibility;

[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class, AllowMultiple = false)]
public sealed class ExtensionIconAttribute(string url) : Attribute
{
    public string Url => url;
}
