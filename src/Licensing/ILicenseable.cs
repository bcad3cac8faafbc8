namespace Privobex.Licensing;

/// <summary>
/// Declares whether an object, such as a handler, requires a license.
/// </summary>
public interface ILicenseable
{
    bool LicenseRequired { get; }
}

/// <summary>
/// Declares that a class or method does not require a license.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
public sealed class LicenseNotRequiredAttribute : Attribute
{
}
