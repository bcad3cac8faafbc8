namespace Privobex.Diagnostics;

public static class LoggerExtensions
{
    /// <summary>
    /// Each helper rejects a null logger up front, then forwards the message unchanged with a fixed
    /// level.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    public static void LogDebug(this ILogger logger, string message)
    {
        ArgumentNullException.ThrowIfNull(logger);

        logger.Log(MessageLevel.Debug, message);
    }
    /// <summary>
    /// Shorthand for logging at Information level.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    public static void LogInformation(this ILogger logger, string message)
    {
        ArgumentNullException.ThrowIfNull(logger);

        logger.Log(MessageLevel.Information, message);
    }
    /// <summary>
    /// Shorthand for logging at Warning level.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    public static void LogWarning(this ILogger logger, string message)
    {
        ArgumentNullException.ThrowIfNull(logger);

        logger.Log(MessageLevel.Warning, message);
    }
    /// <summary>
    /// Shorthand for logging at Error level.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    public static void LogError(this ILogger logger, string message)
    {
        ArgumentNullException.ThrowIfNull(logger);

        logger.Log(MessageLevel.Error, message);
    }
}
