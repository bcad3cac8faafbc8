/*
 * Packs an RGBA color into one 32-bit value, with alpha in the top byte followed by red, green and
 * blue, and parses and formats it as a hex string. Equality and hashing use the packed value, so
 * all four channels count.
 */
using System.Globalization;

namespace Privobex.Web.Controls;

public readonly struct HtmlColor : IEquatable<HtmlColor>
{
    private readonly uint rawColor;

    public HtmlColor(byte red, byte green, byte blue, byte alpha)
    {
        // Example: (0x12, 0x34, 0x56) with the default alpha of 255 packs to 0xFF123456.
        this.rawColor = blue | (uint)green << 8 | (uint)red << 16 | (uint)alpha << 24;
    }
    public HtmlColor(byte red, byte green, byte blue) : this(red, green, blue, 255)
    {
    }

    private HtmlColor(uint code)
    {
        this.rawColor = code;
    }

    public byte Blue => (byte)(this.rawColor & 0xFF);
    public byte Green => (byte)((this.rawColor >> 8) & 0xFF);
    public byte Red => (byte)((this.rawColor >> 16) & 0xFF);
    public byte Alpha => (byte)((this.rawColor >> 24) & 0xFF);

    public static HtmlColor? TryParse(string s)
    {
        if (string.IsNullOrWhiteSpace(s))
            return null;

        // TrimStart removes every leading '#', not just one.
        string codeString = s.TrimStart('#');
        // Three-digit shorthand doubles each digit: abc becomes aabbcc, which parses as 0xAABBCC.
        if (codeString.Length == 3)
        {
            codeString = string.Concat(
                codeString[0].ToString(),
                codeString[0].ToString(),
                codeString[1].ToString(),
                codeString[1].ToString(),
                codeString[2].ToString(),
                codeString[2].ToString()
            );
        }

        // HexNumber accepts no 0x prefix; more than eight digits overflow uint, so parsing fails
        // and null is returned.
        if (uint.TryParse(codeString, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint x))
            return new HtmlColor(x);
        else
            return null;
    }

    public static bool operator ==(HtmlColor color1, HtmlColor color2)
    {
        return Equals(color1, color2);
    }
    public static bool operator !=(HtmlColor color1, HtmlColor color2)
    {
        return !Equals(color1, color2);
    }

    public static bool Equals(HtmlColor color1, HtmlColor color2)
    {
        return color1.rawColor == color2.rawColor;
    }
    public bool Equals(HtmlColor other)
    {
        return Equals(this, other);
    }

    public override bool Equals(object obj)
    {
        return obj is HtmlColor && Equals(this, (HtmlColor)obj);
    }

    public override int GetHashCode()
    {
        return this.rawColor.GetHashCode();
    }

    public override string ToString()
    {
        // X6 pads to at least six digits: 0x0000FF gives #0000FF, while 0xFF123456 keeps all eight
        // digits.
        return "#" + rawColor.ToString("X6");
    }
}
