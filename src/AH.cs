using System.Runtime.InteropServices;
using System.Security;

namespace Privobex;

/// <summary>
/// Shared helper methods.
/// </summary>
public static class AH
{
    /// <summary>
    /// Returns a read-only <see cref="SecureString"/> holding the value, or null when the value is null.
    /// </summary>
    public static SecureString? CreateSecureString(string? value)
    {
        if (value == null)
            return null;

        var secure = new SecureString();
        foreach (var c in value)
            secure.AppendChar(c);
        secure.MakeReadOnly();
        return secure;
    }

    /// <summary>
    /// Returns the plain text of a <see cref="SecureString"/>, or null when it is null.
    /// </summary>
    public static string? Unprotect(SecureString? value)
    {
        if (value == null)
            return null;

        var ptr = Marshal.SecureStringToGlobalAllocUnicode(value);
        try
        {
            return Marshal.PtrToStringUni(ptr, value.Length);
        }
        finally
        {
            Marshal.ZeroFreeGlobalAllocUnicode(ptr);
        }
    }

    /// <summary>
    /// Compares the text of a <see cref="SecureString"/> with a string (ordinal); two nulls are equal.
    /// </summary>
    public static bool Equals(SecureString? a, string? b) => string.Equals(Unprotect(a), b, StringComparison.Ordinal);

    /// <summary>
    /// Compares the text of two <see cref="SecureString"/> instances (ordinal); two nulls are equal.
    /// </summary>
    public static bool Equals(SecureString? a, SecureString? b) => string.Equals(Unprotect(a), Unprotect(b), StringComparison.Ordinal);

    /// <summary>
    /// Returns null when the value equals <paramref name="nullValue"/>, otherwise the value.
    /// </summary>
    public static object? NullIf(object? value, object? nullValue) => object.Equals(value, nullValue) ? null : value;
    public static string? NullIf(string? value, string? nullValue) => value == nullValue ? null : value;
    public static T? NullIf<T>(T value, T nullValue) where T : struct => EqualityComparer<T>.Default.Equals(value, nullValue) ? null : value;

    /// <summary>
    /// Returns the first value that is neither null nor empty, or null.
    /// </summary>
    public static string? CoalesceString(params string?[] values) => values.FirstOrDefault(v => !string.IsNullOrEmpty(v));

    /// <summary>
    /// Splits text into its lines, at \r\n, \n or \r.
    /// </summary>
    public static string[] SplitNewLines(string text)
    {
        ArgumentNullException.ThrowIfNull(text);
        return text.ReplaceLineEndings("\n").Split('\n');
    }

    /// <summary>
    /// Parses an integer (invariant culture); null or anything else that is not an integer gives null.
    /// </summary>
    public static int? ParseInt(string? value) => int.TryParse(value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var result) ? result : null;

    /// <summary>
    /// Writes bytes as hexadecimal text, two digits a byte.
    /// </summary>
    public static string FormatHex(this byte[] data, bool upperCase = true)
    {
        ArgumentNullException.ThrowIfNull(data);
        return upperCase ? Convert.ToHexString(data) : Convert.ToHexStringLower(data);
    }

    /// <summary>
    /// Reads hexadecimal text written by <see cref="FormatHex"/> (either case).
    /// </summary>
    /// <exception cref="FormatException">The text is not hexadecimal.</exception>
    public static byte[] ParseHex(string hex)
    {
        ArgumentNullException.ThrowIfNull(hex);
        return Convert.FromHexString(hex);
    }

    /// <summary>
    /// Starts a switch expression over a value: <c>AH.Switch&lt;T, R&gt;(v).Case(a, x).Default(y).End()</c>.
    /// </summary>
    public static SwitchExpression<T, TResult> Switch<T, TResult>(T value) => new(value);

    public sealed class SwitchExpression<T, TResult>
    {
        private readonly T value;
        private bool matched;
        private TResult result = default!;

        internal SwitchExpression(T value) => this.value = value;

        /// <summary>
        /// Takes <paramref name="caseResult"/> when the value equals <paramref name="caseValue"/> and no earlier case matched.
        /// </summary>
        public SwitchExpression<T, TResult> Case(T caseValue, TResult caseResult)
        {
            if (!this.matched && EqualityComparer<T>.Default.Equals(this.value, caseValue))
                (this.matched, this.result) = (true, caseResult);
            return this;
        }
        /// <summary>
        /// Takes <paramref name="defaultResult"/> when no case matched.
        /// </summary>
        public SwitchExpression<T, TResult> Default(TResult defaultResult)
        {
            if (!this.matched)
                (this.matched, this.result) = (true, defaultResult);
            return this;
        }
        /// <exception cref="InvalidOperationException">No case matched and there is no default.</exception>
        public TResult End() => this.matched ? this.result : throw new InvalidOperationException($"No case matched {this.value}.");
    }
}
