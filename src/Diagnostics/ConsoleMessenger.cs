/*
 * Writes messages to the console under a shared lock, colored by level, sending Warning and higher
 * levels to standard error and the rest to standard output.
 */
namespace Privobex.Diagnostics;

[Undisclosed]
public class ConsoleMessenger : IMessenger
{
    /// <summary>
    /// Static, so every instance and subclass shares one lock; without it, concurrent writers could
    /// interleave their color changes and lines.
    /// </summary>
    protected static readonly object ConsoleLock = new();

    public virtual void Message(IMessage message) => this.Message(message.Level, message.Message);
    public virtual void Message(MessageLevel messageLevel, string message)
    {
        lock (ConsoleLock)
        {
            var originalColor = Console.ForegroundColor;
            try
            {
                // Levels with no mapped color keep the current console color.
                Console.ForegroundColor = GetConsoleColor(messageLevel) ?? originalColor;

                if (messageLevel >= MessageLevel.Warning)
                    Console.Error.WriteLine(message);
                else
                    Console.WriteLine(message);
            }
            finally
            {
                // Runs in finally, so a failing write still restores the prior color.
                Console.ForegroundColor = originalColor;
            }
        }
    }

    public virtual void Initialize()
    {
    }
    public virtual void Terminate()
    {
    }

    private static ConsoleColor? GetConsoleColor(MessageLevel messageLevel)
    {
        return messageLevel switch
        {
            MessageLevel.Debug => ConsoleColor.Gray,
            MessageLevel.Information => ConsoleColor.White,
            MessageLevel.Warning => ConsoleColor.Yellow,
            MessageLevel.Error => ConsoleColor.Red,
            _ => null
        };
    }
}
