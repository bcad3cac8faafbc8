/*
 * Chooses how bytes are protected. The data-protection machine key is used when PreferMachineKey
 * is set, which is the default, or when the default Encrypter is in MachineKey mode; otherwise the
 * default Encrypter is used. Protect and Unprotect must take the same branch for data to
 * round-trip.
 */
namespace Privobex.Web.Security;

public static class EncryptionKey
{
    public static bool PreferMachineKey { get; set; } = true;

    public static byte[] Protect(byte[] data)
    {
        if (EncryptionKey.PreferMachineKey || Privobex.Security.Encrypter.Default.EncryptionMode == Privobex.Security.EncryptionMode.MachineKey)
        {
            return AhMachineKey.Protect(data);
        }

        return Privobex.Security.Encrypter.Default.Encrypt(data);
    }

    public static byte[] Unprotect(byte[] protectedData)
    {
        if (EncryptionKey.PreferMachineKey || Privobex.Security.Encrypter.Default.EncryptionMode == Privobex.Security.EncryptionMode.MachineKey)
        {
            return AhMachineKey.Unprotect(protectedData);
        }

        return Privobex.Security.Encrypter.Default.Decrypt(protectedData);
    }
}
