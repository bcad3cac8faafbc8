/*
 * Extension helpers wrap a message string in a LogMessage with a fixed level and pass it to the
 * sink's Log method; each throws ArgumentNullException on a null sink before building anything.
 */
namespace Privobex.Diagnostics;

public static class LoggerExtensions
{
    [System.Diagnostics.DebuggerStepThrough]
    public static void LogDebug(this ILogSink logger, string message)
    {
        ArgumentNullException.ThrowIfNull(logger);

        logger.Log(new LogMessage(MessageLevel.Debug, message));
    }
    [System.Diagnostics.DebuggerStepThrough]
    public static void LogInformation(this ILogSink logger, string message)
    {
        ArgumentNullException.ThrowIfNull(logger);

        logger.Log(new LogMessage(MessageLevel.Information, message));
    }
    [System.Diagnostics.DebuggerStepThrough]
    public static void LogWarning(this ILogSink logger, string message)
    {
        ArgumentNullException.ThrowIfNull(logger);

        logger.Log(new LogMessage(MessageLevel.Warning, message));
    }
    [System.Diagnostics.DebuggerStepThrough]
    public static void LogError(this ILogSink logger, string message, Exception? exception = null)
    {
        ArgumentNullException.ThrowIfNull(logger);

        // The exception's full ToString text becomes Details, and the exception object itself is
        // kept as ContextData; both are null when no exception is given.
        logger.Log(new LogMessage(MessageLevel.Error, message, Details: exception?.ToString(), ContextData: exception));
    }
}
