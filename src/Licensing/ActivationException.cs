using System;

namespace Privobex.Licensing;

/// <summary>
/// Thrown when a remote server is unable to activate a system, for example,
/// because the activation code is incorrect, or the activation server is offline.
/// </summary>
public class ActivationException : LicensingException
{
    /// <summary>
    /// Initializes a new instance of the ActivationException class.
    /// </summary>
    public ActivationException()
    {
    }
    /// <summary>
    /// Initializes a new instance of the ActivationException class.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    public ActivationException(string message)
        : base(message)
    {
    }
    /// <summary>
    /// Initializes a new instance of the ActivationException class.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    /// <param name="innerException">The inner exception.</param>
    public ActivationException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
