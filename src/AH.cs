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
}
