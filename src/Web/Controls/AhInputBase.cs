/*
 * Base for single input elements. It fixes the tag and type attribute, maps the post key to the
 * name attribute, and passes only the first posted value to the subclass's SetValue.
 */
using System.CodeDom.Compiler;

namespace Privobex.Web.Controls;

public abstract class AhInputBase : Element, ISimplePostControl
{
    protected AhInputBase(string inputType)
        : base("input")
    {
        this.Attributes["type"] = inputType;
    }

    public bool Disabled
    {
        get => !string.IsNullOrEmpty(this.Attributes["disabled"]);
        set => this.Attributes["disabled"] = value ? "disabled" : null;
    }

    protected abstract void SetValue(string? value);

    string? ISimplePostControl.Key
    {
        get => this.Attributes["name"];
        set => this.Attributes["name"] = value;
    }
    /// <summary>
    /// A null array or an empty array reaches SetValue as null, and any values after the first are
    /// dropped.
    /// </summary>
    void ISimplePostControl.SetValues(string?[]? value) => this.SetValue(value?.FirstOrDefault());
}
