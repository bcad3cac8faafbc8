#nullable enable

namespace Privobex.Licensing;

public sealed class LicenseDetails<TKey> : LicenseDetails
    where TKey : LicenseKeyBase
{
    internal LicenseDetails(string rawLicenseKey, TKey? licenseKey = null, string? activationCode = null, bool isActivationCodeValid = false) 
        : base(rawLicenseKey, licenseKey, activationCode, isActivationCodeValid)
    {
    }

    /// <summary>
    /// The cast is valid because the constructor only accepts a TKey for the base key.
    /// </summary>
    public new TKey? LicenseKey => (TKey?)base.LicenseKey;
}
