using System.Text;

namespace Privobex.Web.Controls;

public readonly partial struct CssUnit
{
    /// <summary>
    /// Appends the unit suffix after the number already written; the callers leave room for it.
    /// </summary>
    private void FormatType(Span<char> destination, ref int charsWritten)
    {
        var text = this.TypeText;
        text.CopyTo(destination[charsWritten..]);
        charsWritten += text.Length;
    }
    private void FormatType(Span<byte> utf8Destination, ref int bytesWritten)
    {
        bytesWritten += Encoding.ASCII.GetBytes(this.TypeText, utf8Destination[bytesWritten..]);
    }
}
