namespace Privobex.Diagnostics;

/// <summary>
/// A log message.
/// </summary>
public interface IMessage
{
    MessageLevel Level { get; }
    string Message { get; }
    string? Category { get; }
    string? Details { get; }
    object? ContextData { get; }
}

/// <summary>
/// The plain <see cref="IMessage"/> that <see cref="Logger"/> and <see cref="LoggerExtensions"/> create.
/// </summary>
public sealed record LogMessage(MessageLevel Level, string Message, string? Category = null, string? Details = null, object? ContextData = null) : IMessage;
