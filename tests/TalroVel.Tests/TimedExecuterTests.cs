/*
 * Checks SlimTimedExecuterBase scheduling: Throttle sets the pause between runs, a negative value
 * gives one run, zero gives none, and Stop ends further runs.
 */
using Privobex;
using Xunit;

namespace TalroVel.Tests;

public class TimedExecuterTests
{
    private sealed class Executer(int throttle) : SlimTimedExecuterBase
    {
        public int Runs;
        protected override int Throttle => throttle;
        /// <summary>
        /// Incremented with Interlocked because the test reads Runs while runs may still be
        /// happening.
        /// </summary>
        protected override void Execute() => Interlocked.Increment(ref this.Runs);
    }

    [Fact]
    public async Task RunsAgainAfterItsThrottleUntilStopped()
    {
        using var executer = new Executer(1);
        executer.Start();
        Assert.True(executer.IsRunning);
        var deadline = DateTime.UtcNow.AddSeconds(10);
        while (executer.Runs < 2 && DateTime.UtcNow < deadline)
            await Task.Delay(20);
        // The test expects exactly two runs when it first sees two, and still two 1.5 seconds
        // after Stop.
        Assert.Equal(2, executer.Runs);

        executer.Stop();
        Assert.False(executer.IsRunning);
        await Task.Delay(1500);
        Assert.Equal(2, executer.Runs);
    }

    [Theory]
    [InlineData(-1, 1)]
    [InlineData(0, 0)]
    public async Task NegativeThrottleRunsOnceAndZeroNever(int throttle, int expected)
    {
        using var executer = new Executer(throttle);
        executer.Start();
        await Task.Delay(1500);
        Assert.Equal(expected, executer.Runs);
    }
}
