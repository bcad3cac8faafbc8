using System.Collections.Immutable;

namespace Privobex.Diagnostics;

/// <summary>
/// Sends log messages to the messengers that the program registers.
/// </summary>
public static class Logger
{
    private static ImmutableArray<IMessenger> messengers = [];

    /// <summary>
    /// Registers a messenger to receive every logged message, and initializes it.
    /// </summary>
    public static void AddMessenger(IMessenger messenger)
    {
        ArgumentNullException.ThrowIfNull(messenger);
        messenger.Initialize();
        ImmutableInterlocked.Update(ref messengers, m => m.Add(messenger));
    }

    /// <summary>
    /// Unregisters a messenger and terminates it.
    /// </summary>
    public static void RemoveMessenger(IMessenger messenger)
    {
        if (ImmutableInterlocked.Update(ref messengers, m => m.Remove(messenger)))
            messenger.Terminate();
    }

    public static void Debug(string message, params object[] args) => Log(MessageLevel.Debug, Format(message, args));
    public static void Information(string message, params object[] args) => Log(MessageLevel.Information, Format(message, args));
    public static void Warning(string message, params object[] args) => Log(MessageLevel.Warning, Format(message, args));
    public static void Error(string message, params object[] args) => Log(MessageLevel.Error, Format(message, args));

    public static void Log(MessageLevel level, string message, string? category = null, string? details = null, object? contextData = null)
        => Log(new LogMessage(level, message, category, details, contextData));

    public static void Log(IMessage message)
    {
        ArgumentNullException.ThrowIfNull(message);
        foreach (var messenger in messengers)
            messenger.Message(message);
    }

    /// <summary>
    /// Logs a message, taking its category and context data from the template where the message has none.
    /// </summary>
    public static void Log(IMessage message, IMessage? template)
    {
        ArgumentNullException.ThrowIfNull(message);
        if (template != null)
            message = new LogMessage(message.Level, message.Message, message.Category ?? template.Category, message.Details, message.ContextData ?? template.ContextData);
        Log(message);
    }

    /// <summary>
    /// Creates a template that supplies a category and context data to the messages logged through it.
    /// </summary>
    public static IMessage CreateTemplate(string? category, params object?[] contextData)
    {
        object? context = contextData switch
        {
            null or [] or [null] => null,
            [var single] => single,
            _ => contextData
        };
        return new LogMessage(MessageLevel.Debug, string.Empty, category, null, context);
    }

    private static string Format(string message, object[] args) => args is { Length: > 0 } ? string.Format(message, args) : message;
}
