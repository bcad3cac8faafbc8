/*
 * Three license kinds, with Enterprise as the default zero value.
 */
namespace Privobex.Licensing
{
    public enum HedgehogLicenseType
    {
        Enterprise,
        Trial,
        Free
    }
}
