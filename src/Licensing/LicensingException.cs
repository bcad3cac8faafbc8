namespace Privobex.Licensing;

/// <summary>
/// The base class of licensing errors.
/// </summary>
public class LicensingException : Exception
{
    public LicensingException()
    {
    }
    public LicensingException(string message)
        : base(message)
    {
    }
    public LicensingException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
