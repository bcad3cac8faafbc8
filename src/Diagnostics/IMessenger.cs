namespace Privobex.Diagnostics;

/// <summary>
/// Receives messages.
/// </summary>
public interface IMessenger
{
    /// <summary>
    /// Logs an <see cref="IMessage"/> object.
    /// </summary>
    /// <param name="message">Message to write.</param>
    void Message(IMessage message);

    /// <summary>
    /// Performs implementation-specific startup initialization.
    /// </summary>
    void Initialize() { }

    /// <summary>
    /// Performs implementation-specific shutdown.
    /// </summary>
    void Terminate() { }
}
