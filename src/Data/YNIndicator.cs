namespace Privobex.Data;

/// <summary>
/// A yes/no value stored in a database as "Y" or "N".
/// </summary>
public readonly struct YNIndicator : IEquatable<YNIndicator>
{
    private readonly bool value;

    public YNIndicator(bool value) => this.value = value;

    public static implicit operator bool(YNIndicator indicator) => indicator.value;
    public static implicit operator YNIndicator(bool value) => new(value);
    public static explicit operator YNIndicator(string value) => Parse(value);
    public static bool operator ==(YNIndicator a, YNIndicator b) => a.value == b.value;
    public static bool operator !=(YNIndicator a, YNIndicator b) => a.value != b.value;

    /// <summary>
    /// Parses "Y" or "N" (either case).
    /// </summary>
    /// <exception cref="FormatException">The value is neither Y nor N.</exception>
    public static YNIndicator Parse(string? value) => TryParse(value) ?? throw new FormatException($"'{value}' is not a valid Y/N indicator.");
    /// <summary>
    /// Parses "Y" or "N" (either case); anything else gives null.
    /// </summary>
    public static YNIndicator? TryParse(string? value) => TryParse(value.AsSpan(), out var result) ? result : null;
    public static bool TryParse(ReadOnlySpan<char> value, out YNIndicator result)
    {
        var parsed = value switch
        {
            "Y" or "y" => true,
            "N" or "n" => (bool?)false,
            _ => null
        };
        result = parsed.GetValueOrDefault();
        return parsed.HasValue;
    }

    public bool Equals(YNIndicator other) => this.value == other.value;
    public override bool Equals(object? obj) => obj is YNIndicator other && this.Equals(other);
    public override int GetHashCode() => this.value.GetHashCode();
    public override string ToString() => this.value ? "Y" : "N";
}
