/*
 * Wraps ASP.NET Core data protection around one provider named after TalroVel.ApplicationName.
 * Each Protect or Unprotect call builds a protector from the given purposes, or from a single
 * default purpose when none are passed.
 */
using Microsoft.AspNetCore.DataProtection;

namespace Privobex.Web.Security;

public static class AhMachineKey
{
    /// <summary>
    /// Lazy creation lets TalroVel.ApplicationName be set before first use; if it is still null
    /// then, every later use throws.
    /// </summary>
    private static readonly Lazy<IDataProtectionProvider> provider = new(CreateProvider);
    private static readonly string[] defaultPurpose = ["ahweb"];

    public static byte[] Protect(byte[] userData, params string[] purposes)
    {
        return provider.Value.CreateProtector(GetPurposes(purposes)).Protect(userData);
    }

    public static byte[] Unprotect(byte[] protectedData, params string[] purposes)
    {
        return provider.Value.CreateProtector(GetPurposes(purposes)).Unprotect(protectedData);
    }

    private static IDataProtectionProvider CreateProvider() => DataProtectionProvider.Create(TalroVel.ApplicationName ?? throw new InvalidOperationException("TalroVel.ApplicationName has not been initialized."));

    /// <summary>
    /// Data only unprotects under the same purposes it was protected with. For example, output of
    /// Protect(data) fails in Unprotect(data, "x") because the purpose lists differ.
    /// </summary>
    private static IEnumerable<string> GetPurposes(string[] purposes)
    {
        if (purposes == null || purposes.Length == 0)
        {
            return defaultPurpose;
        }

        return purposes;
    }
}
