/*
 * Renders a file input whose name attribute is its post key. Ordinary posted values are ignored,
 * and UploadedFile and FileName can only be set from within the assembly.
 */
using Privobex.Web.ClientResources;
#nullable enable

namespace Privobex.Web.Controls;

public sealed class AhFileUpload : Element, ISimplePostControl
{
    public AhFileUpload() : base("input")
    {
        this.Attributes["type"] = "file";
    }

    public Stream? UploadedFile { get; internal set; }
    public string? FileName { get; internal set; }

    string? ISimplePostControl.Key
    {
        get => this.Attributes["name"];
        set => this.Attributes["name"] = value;
    }

    void ISimplePostControl.SetValues(string?[]? values)
    {
        // file is processed separately
    }
}
