namespace Privobex.Licensing;

/// <summary>
/// The base class of a product's decoded license key.
/// </summary>
public abstract class LicenseKeyBase
{
}
