/*
 * Keeps four old SecureString helpers. Each is hidden from editor listings and marked obsolete as
 * an error, so any call to them no longer compiles. Each body only forwards its arguments to the
 * AH method named in its attribute.
 */
using System;
using System.ComponentModel;
using System.Security;

namespace Privobex
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static class SecureStringExtensions
    {
        [Obsolete("Use AH.CreateSecureString instead.", true)]
        public static SecureString ToSecureString(string thisValue)
        {
            return AH.CreateSecureString(thisValue);
        }

        [Obsolete("Use AH.Unprotect instead.", true)]
        public static string ToUnsecureString(SecureString thisValue)
        {
            return AH.Unprotect(thisValue);
        }

        [Obsolete("Use AH.Equals instead.", true)]
        public static bool Equals(SecureString thisValue, string value)
        {
            return AH.Equals(thisValue, value);
        }

        [Obsolete("Use AH.Equals instead.", true)]
        public static bool Equals(SecureString thisValue, SecureString value)
        {
            return AH.Equals(thisValue, value);
        }
    }
}
