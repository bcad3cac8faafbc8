using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Privobex.Web.Controls;

/// <summary>
/// Represents a CSS unit value defined by a specific type and value.
/// </summary>
/// <remarks>
/// The <see cref="CssUnit"/> struct encapsulates a CSS unit type and a corresponding numerical value.
/// It implements comparison, equality, parsing, and formatting interfaces for accurate manipulation and display of CSS units.
/// </remarks>
public readonly partial struct CssUnit : IEquatable<CssUnit>, IComparable<CssUnit>, ISpanFormattable, IUtf8SpanFormattable, IParsable<CssUnit>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CssUnit"/> struct with the specified value and unit type.
    /// </summary>
    /// <param name="value">The numeric value of the CSS unit.</param>
    /// <param name="type">The type of the CSS unit. Defaults to <see cref="CssUnitType.Unspecified"/>.</param>
    /// <remarks>
    /// This constructor creates an instance of the <see cref="CssUnit"/> struct, representing a CSS unit value. Use this constructor to define the value and type of the CSS unit
    /// explicitly for accurate CSS measurements.
    /// </remarks>
    public CssUnit(int value, CssUnitType type = CssUnitType.Unspecified)
    {
        this.Type = type;
        this.Value = value;
    }

    /// <summary>
    /// Gets the CSS unit type.
    /// </summary>
    public CssUnitType Type { get; }
    /// <summary>
    /// Gets the unit value.
    /// </summary>
    public int Value { get; }

    /// <summary>
    /// Unspecified and any unknown type render as "px", so new CssUnit(5) prints "5px".
    /// </summary>
    private string TypeText => this.Type switch
    {
        CssUnitType.Percent => "%",
        CssUnitType.Pixels => "px",
        CssUnitType.Points => "pt",
        CssUnitType.Em => "em",
        _ => "px",
    };

    /// <summary>
    /// Implicit cast from <see cref="int"/> to <see cref="CssUnit"/>.
    /// </summary>
    /// <param name="value">
    /// The source (Involves casting from <see cref="int"/> to <see cref="CssUnit"/>).
    /// </param>
    /// <returns>
    /// The result of the cast (Involves casting from <see cref="int"/> to <see cref="CssUnit"/>).
    /// </returns>
    public static implicit operator CssUnit(int value) => new CssUnit(value);

    /// <summary>
    /// Evaluates whether two specified <see cref="CssUnit"/> objects represent the same CSS unit and value.
    /// </summary>
    /// <param name="a">The first <see cref="CssUnit"/> object to compare.</param>
    /// <param name="b">The second <see cref="CssUnit"/> object to compare.</param>
    /// <returns><see langword="true"/> if <paramref name="a"/> and <paramref name="b"/> represent the equivalent values; otherwise, <see langword="false"/>.</returns>
    public static bool operator ==(CssUnit a, CssUnit b) => Equals(a, b);

    /// <summary>
    /// Evaluates whether two <see cref="CssUnit"/> instances are not equal.
    /// </summary>
    /// <param name="a">The first <see cref="CssUnit"/> instance to compare.</param>
    /// <param name="b">The second <see cref="CssUnit"/> instance to compare.</param>
    /// <returns><see langword="true"/> if <paramref name="a"/> is not equal to <paramref name="b"/>; otherwise, <see langword="false"/>.</returns>
    public static bool operator !=(CssUnit a, CssUnit b) => !Equals(a, b);

    /// <summary>
    /// Determines whether this <see cref="CssUnit"/> is equal to another <see cref="CssUnit"/>.
    /// </summary>
    /// <param name="other">The <see cref="CssUnit"/> to compare with the current object.</param>
    /// <returns><see langword="true"/> if the specified object is equal to this instance; otherwise, <see langword="false"/>.</returns>
    bool IEquatable<CssUnit>.Equals(CssUnit other) => Equals(this, other);

    /// <summary>
    /// Compares this instance to another <see cref="CssUnit"/> and returns an indication
    /// of their relative order, first by unit type and then by value.
    /// </summary>
    /// <param name="other">The other object to compare.</param>
    /// <returns>A negative number, zero, or a positive number if this instance precedes, equals, or follows <paramref name="other"/>.</returns>
    int IComparable<CssUnit>.CompareTo(CssUnit other)
    {
        // Orders by unit type first, so 100px and 1em are never compared by size; the enum order
        // of CssUnitType decides.
        if (this.Type != other.Type)
            return this.Type.CompareTo(other.Type);

        return this.Value.CompareTo(other.Value);
    }

    /// <summary>
    /// Determines whether the specified <see cref="CssUnit"/> instances are considered equal.
    /// </summary>
    /// <param name="a">The first <see cref="CssUnit"/> to compare.</param>
    /// <param name="b">The second <see cref="CssUnit"/> to compare.</param>
    /// <returns><see langword="true"/> if the <see cref="Type"/> and <see cref="Value"/> properties are equal; otherwise, <see langword="false"/>.</returns>
    public static bool Equals(CssUnit a, CssUnit b)
    {
        // Compares type and raw value only. 10 with Unspecified and 10px are not equal, although
        // both render as "10px".
        return a.Type == b.Type
            && a.Value == b.Value;
    }
    /// <summary>
    /// Determines whether this instance and a specified object, which must also be a <see cref="CssUnit"/> object, have the same value.
    /// </summary>
    /// <param name="obj">The object to compare to this instance.</param>
    /// <returns><see langword="true"/> if <paramref name="obj"/> is a <see cref="CssUnit"/>
    /// and its value is the same value as this instance; otherwise, <see langword="false"/>.</returns>
    public override bool Equals(object? obj)
    {
        if (obj is CssUnit other)
            return Equals(this, other);

        return false;
    }
    /// <summary>
    /// Returns the hash code for this instance.
    /// </summary>
    /// <returns>A 32-bit signed integer that is the hash code for this instance.</returns>
    public override int GetHashCode() => HashCode.Combine(this.Type, this.Value);

    /// <summary>
    /// Converts the value of this instance to its equivalent string representation.
    /// </summary>
    /// <returns>The string representation of the value of this instance.</returns>
    public override string ToString() => $"{this.Value}{this.TypeText}";

    /// <summary>
    /// Parses a string representation of CSS unit (e.g. "55px").
    /// </summary>
    /// <param name="value">The string to be parsed.</param>
    /// <returns>A <see cref="CssUnit"/> or null.</returns>
    public static CssUnit? TryParse(string? value)
    {
        if (!TryParse(value, out var result))
            return null;

        return result;
    }

    /// <summary>
    /// Creates a <see cref="CssUnit" /> representing a percentage value.
    /// </summary>
    /// <param name="value">The percentage value.</param>
    /// <returns>A new <see cref="CssUnit"/> object.</returns>
    public static CssUnit Percentage(int value) => new(value, CssUnitType.Percent);

    /// <summary>
    /// Parses a string representation of a CSS unit.
    /// </summary>
    /// <param name="s">The string to be parsed.</param>
    /// <param name="provider">Not used.</param>
    /// <returns>The parsed CSS unit.</returns>
    /// <exception cref="FormatException"><paramref name="s"/> is not a valid CSS unit specification.</exception>
    public static CssUnit Parse(string s, IFormatProvider? provider = null)
    {
        // Parse throws ArgumentException for null or empty input, while TryParse returns false for
        // it.
        ArgumentException.ThrowIfNullOrEmpty(s, nameof(s));
        if (!TryParse(s, out var result))
            throw new FormatException("Invalid CSS unit specification.");

        return result;
    }

    /// <summary>
    /// Attempts to parse a string into a <see cref="CssUnit"/> object.
    /// </summary>
    /// <param name="s">The string representing a CSS unit to parse.</param>
    /// <param name="result">When the method returns, contains the parsed <see cref="CssUnit"/> if the parsing was successful; otherwise, the default value of <see cref="CssUnit"/>.</param>
    /// <returns><see langword="true"/> if the parsing was successful; otherwise, <see langword="false"/>.</returns>
    public static bool TryParse([NotNullWhen(true)] string? s, [MaybeNullWhen(false)] out CssUnit result)
    {
        result = default;

        if (string.IsNullOrEmpty(s))
            return false;

        var m = ValueRegex().Match(s);
        if (!m.Success)
            return false;

        // Cannot throw a format error, because the regex allows digits only. A long enough run of
        // digits can still overflow int and throw.
        int value = int.Parse(m.Groups[1].ValueSpan, NumberStyles.Integer);
        // The suffix is matched case-insensitively, and lowered for this switch, so "10PT" parses
        // as points.
        var type = m.Groups[2].Value.ToLowerInvariant() switch
        {
            "%" => CssUnitType.Percent,
            "px" => CssUnitType.Pixels,
            "pt" => CssUnitType.Points,
            "em" => CssUnitType.Em,
            _ => CssUnitType.Unspecified
        };

        result = new CssUnit(value, type);
        return true;
    }

    /// <summary>
    /// Formats the value of the current instance using the specified format.
    /// </summary>
    /// <param name="destination">The Span of characters to write this instance's value to.</param>
    /// <param name="charsWritten">When this method returns, contains the number of characters that were written in <paramref name="destination" />.</param>
    /// <param name="format">The format to use. -or- A null reference (Nothing in Visual Basic) to use the default format defined for the type of the <see cref="T:System.IFormattable" /> implementation.</param>
    /// <param name="provider">The provider to use to format the value. -or-  a null reference (<see langword="Nothing" /> in Visual Basic) to obtain the numeric format information from the current locale setting of the operating system.</param>
    /// <returns><see langword="true" /> if the formatting was successful; otherwise, <see langword="false" />.</returns>
    public bool TryFormat(Span<char> destination, out int charsWritten, ReadOnlySpan<char> format = default, IFormatProvider? provider = null)
    {
        var value = this.Value;
        // Requires at least two free chars after the number, enough for the longest suffix. "%"
        // needs only one, so a buffer that would fit a percent value exactly is still rejected.
        if (!value.TryFormat(destination, out charsWritten) || (destination.Length - charsWritten) < 2)
            return false;

        this.FormatType(destination, ref charsWritten);
        return true;
    }
    /// <summary>
    /// Tries to format the value of the current instance as UTF-8 into the provided span of bytes.
    /// </summary>
    /// <param name="utf8Destination">The span in which to write this instance's value formatted as a span of UTF-8 bytes.</param>
    /// <param name="bytesWritten">When this method returns, contains the number of bytes that were written in <paramref name="utf8Destination" />.</param>
    /// <param name="format">The format to use. -or- A null reference (Nothing in Visual Basic) to use the default format defined for the type of the <see cref="T:System.IFormattable" /> implementation.</param>
    /// <param name="provider">The provider to use to format the value. -or-  a null reference (<see langword="Nothing" /> in Visual Basic) to obtain the numeric format information from the current locale setting of the operating system.</param>
    /// <returns><see langword="true" /> if the formatting was successful; otherwise, <see langword="false" />.</returns>
    public bool TryFormat(Span<byte> utf8Destination, out int bytesWritten, ReadOnlySpan<char> format = default, IFormatProvider? provider = null)
    {
        var value = this.Value;
        if (!value.TryFormat(utf8Destination, out bytesWritten) || (utf8Destination.Length - bytesWritten) < 2)
            return false;

        this.FormatType(utf8Destination, ref bytesWritten);
        return true;
    }
    /// <summary>
    /// The format string and provider are ignored, so all formatting is culture-invariant digits
    /// plus the suffix.
    /// </summary>
    string IFormattable.ToString(string? format, IFormatProvider? formatProvider) => ToString();
    static bool IParsable<CssUnit>.TryParse([NotNullWhen(true)] string? s, IFormatProvider? provider, [MaybeNullWhen(false)] out CssUnit result) => TryParse(s, out result);

    /// <summary>
    /// Accepts only non-negative integers with an optional suffix and no spaces. "-5px", "1.5em"
    /// and " 5px" all fail.
    /// </summary>
    [GeneratedRegex("^(?<1>[0-9]+)(?<2>p[xt]|%|em)?$", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.CultureInvariant)]
    private static partial Regex ValueRegex();
}
