/*
 * Holds a license key's raw text, its decoded form, an activation code and whether that code was
 * accepted, all fixed when the object is built. The generic subclass passes everything to the base
 * constructor and re-exposes the decoded key as TKey, so callers get a typed key without a second
 * copy.
 */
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
    /// The cast holds because this subclass's constructor only accepts a TKey; it yields null when
    /// no decoded key was given.
    /// </summary>
    public new TKey? LicenseKey => (TKey?)base.LicenseKey;
}

/// <summary>
/// A license key as entered, its decoded form, and its activation code.
/// </summary>
public class LicenseDetails
{
    internal LicenseDetails(string rawLicenseKey, LicenseKeyBase? licenseKey, string? activationCode, bool isActivationCodeValid)
    {
        this.RawLicenseKey = rawLicenseKey;
        this.LicenseKey = licenseKey;
        this.ActivationCode = activationCode;
        this.IsActivationCodeValid = isActivationCodeValid;
    }

    public string RawLicenseKey { get; }
    public LicenseKeyBase? LicenseKey { get; }
    public string? ActivationCode { get; }
    public bool IsActivationCodeValid { get; }
}
