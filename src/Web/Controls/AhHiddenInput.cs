/*
 * A hidden input whose text lives in the value attribute. The first posted value replaces it, and
 * a missing attribute reads as an empty string.
 */
using System.CodeDom.Compiler;
#nullable enable
namespace Privobex.Web.Controls;

public class AhHiddenInput : AhInputBase
{
    public AhHiddenInput() : base("hidden")
    {
    }
    public AhHiddenInput(string value)
        : this()
    {
        this.Value = value;
    }

    protected override void SetValue(string? value) => this.Value = value;

    public string Value
    {
        get => this.Attributes["value"] ?? string.Empty;
        set => this.Attributes["value"] = value;
    }
}
