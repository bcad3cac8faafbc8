namespace Privobex.Security;

/// <summary>
/// How a value is encrypted.
/// </summary>
public enum EncryptionMode
{
    None,
    Aes128,
    Aes256,
    MachineKey
}
