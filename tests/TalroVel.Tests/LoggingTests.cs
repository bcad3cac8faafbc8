/*
 * Checks the logger from two sides. A console messenger routes messages to standard output or
 * standard error by level. A failing task runner's error is captured by an in-memory messenger.
 * Both tests register their messenger with the static Logger and remove it in a finally block,
 * because Logger is shared by every test in the run and a leftover messenger would keep receiving
 * other tests' messages.
 */
using System.Collections.Concurrent;
using Privobex;
using Privobex.Diagnostics;
using Xunit;

namespace TalroVel.Tests;

public class LoggingTests
{
    private sealed class Capture : IMessenger
    {
        /// <summary>
        /// A concurrent queue lets messages enqueued from any thread be read safely by the test
        /// afterwards.
        /// </summary>
        public readonly ConcurrentQueue<IMessage> Messages = new();
        public void Message(IMessage message) => this.Messages.Enqueue(message);
    }

    /// <summary>
    /// The test expects this category, "Jobs", as the Category of the messages logged for this
    /// runner.
    /// </summary>
    [System.ComponentModel.Category("Jobs")]
    private sealed class FailingRunner : TaskRunner
    {
        public override TimeSpan TimedInterval => TimeSpan.FromMinutes(1);
        protected override Task RunAsync(object? arguments, CancellationToken cancellationToken) => throw new InvalidOperationException("boom");
    }

    [Fact]
    public void ConsoleMessengerWritesWarningAndAboveToStandardError()
    {
        // The real console writers are saved first and restored in finally, so later output goes
        // to the real console even if logging throws.
        var (oldOut, oldError) = (Console.Out, Console.Error);
        var (stdout, stderr) = (new StringWriter(), new StringWriter());
        var messenger = new ConsoleMessenger();
        Console.SetOut(stdout);
        Console.SetError(stderr);
        try
        {
            Logger.AddMessenger(messenger);
            Logger.Information("info {0}", 1);
            Logger.Warning("warn {0}", 2);
            Logger.Log(MessageLevel.Error, "error 3");
        }
        finally
        {
            Logger.RemoveMessenger(messenger);
            Console.SetOut(oldOut);
            Console.SetError(oldError);
        }
        // This is logged after removal and after the console is restored, so it must not reach the
        // captured stderr; that shows RemoveMessenger detached the messenger.
        Logger.Warning("after removal");

        Assert.Contains("info 1", stdout.ToString());
        Assert.DoesNotContain("warn", stdout.ToString());
        Assert.Contains("warn 2", stderr.ToString());
        Assert.Contains("error 3", stderr.ToString());
        Assert.DoesNotContain("after removal", stderr.ToString());
    }

    [Fact]
    public async Task RunnerFailureIsLoggedWithItsCategoryAndException()
    {
        var capture = new Capture();
        Logger.AddMessenger(capture);
        try
        {
            await new FailingRunner().RunOnceAsync();
        }
        finally
        {
            Logger.RemoveMessenger(capture);
        }

        // The predicate requires exactly one error that mentions "boom"; the exception object
        // arrives as ContextData and its text in Details.
        var error = Assert.Single(capture.Messages, m => m.Level == MessageLevel.Error && m.Message.Contains("boom"));
        Assert.Equal("Jobs", error.Category);
        Assert.IsType<InvalidOperationException>(error.ContextData);
        Assert.Contains("boom", error.Details);
        Assert.Contains(capture.Messages, m => m.Level == MessageLevel.Information && m.Category == "Jobs");
    }
}
