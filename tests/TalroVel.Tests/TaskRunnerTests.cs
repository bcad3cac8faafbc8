/*
 * Exercises TaskRunnerManager: timed runs on a primary manager, runs by name, startup gating,
 * subtasks in status, and the slim binary format of status records. CountingRunner counts its runs
 * and signals the first through a TaskCompletionSource. SubtaskRunner starts one subtask that
 * stays blocked on a gate the test opens. Waits use polling loops or WaitAsync with deadlines, so
 * a stuck run fails the test rather than hanging it.
 */
using Privobex;
using Privobex.Diagnostics;
using Privobex.Serialization;
using Xunit;

namespace TalroVel.Tests;

public class TaskRunnerTests
{
    private sealed class CountingRunner : TaskRunner
    {
        /// <summary>
        /// Incremented with Interlocked because triggered runs can finish while the test is polling
        /// the count.
        /// </summary>
        public int Runs;
        /// <summary>
        /// RunContinuationsAsynchronously keeps the awaiting test from continuing inline inside
        /// RunAsync.
        /// </summary>
        public readonly TaskCompletionSource Ran = new(TaskCreationOptions.RunContinuationsAsynchronously);
        public override TimeSpan TimedInterval => TimeSpan.FromSeconds(1);
        protected override Task RunAsync(object? arguments, CancellationToken cancellationToken)
        {
            Interlocked.Increment(ref this.Runs);
            this.Ran.TrySetResult();
            return Task.CompletedTask;
        }
    }

    private sealed class SubtaskRunner : TaskRunnerWithSubtasks<int>
    {
        public readonly TaskCompletionSource Gate = new(TaskCreationOptions.RunContinuationsAsynchronously);
        public readonly TaskCompletionSource Started = new(TaskCreationOptions.RunContinuationsAsynchronously);
        public override TimeSpan TimedInterval => TimeSpan.FromMinutes(1);
        protected override Task RunAsync(object? arguments, CancellationToken cancellationToken)
        {
            // RunAsync returns at once while subtask 7 keeps running until Gate completes, so the
            // subtask outlives the run that started it.
            this.StartSubtask(7, async ctx => { this.Started.TrySetResult(); await this.Gate.Task; }, "seven");
            return Task.CompletedTask;
        }
    }

    private sealed class PrimaryManager(IEnumerable<TaskRunner> runners) : TaskRunnerManager(runners)
    {
        /// <summary>
        /// The timer test uses this override; the other tests use a plain TaskRunnerManager and
        /// start runs by name.
        /// </summary>
        public override bool IsPrimary => true;
    }

    [Fact]
    public async Task PrimaryManagerRunsRunnerOnItsTimerAndStops()
    {
        var runner = new CountingRunner();
        await using var manager = new PrimaryManager([runner]);
        manager.Start();
        Assert.True(manager.IsDispatcherRunning);

        // The runner's interval is one second; the 20-second limit only bounds the wait.
        await runner.Ran.Task.WaitAsync(TimeSpan.FromSeconds(20));
        var status = Assert.Single(manager.GetStatus());
        Assert.Equal(nameof(CountingRunner), status.TaskRunnerName);
        Assert.NotNull(status.LastRunTime);

        await manager.StopAsync();
        Assert.False(manager.IsDispatcherRunning);
    }

    [Fact]
    public async Task RunOnceAndTriggerOnceRunByName()
    {
        var runner = new CountingRunner();
        // Start is never called here, so runs happen only through the by-name calls.
        await using var manager = new TaskRunnerManager(runner);
        await manager.RunOnceAsync(nameof(CountingRunner));
        Assert.Equal(1, runner.Runs);

        // TriggerOnce returns before the run happens, so the test polls for up to ten seconds for
        // the second run.
        manager.TriggerOnce(nameof(CountingRunner));
        var deadline = DateTime.UtcNow.AddSeconds(10);
        while (runner.Runs < 2 && DateTime.UtcNow < deadline)
            await Task.Delay(20);
        Assert.Equal(2, runner.Runs);

        // An unknown name raises no error, and the indexer gives null for it.
        await manager.RunOnceAsync("nobody");
        Assert.Null(manager["nobody"]);
    }

    [Fact]
    public async Task LazySequenceGivesManagerToTheStoredRunners()
    {
        // Select makes a new runner on each enumeration, so the test passes only if the manager
        // enumerates once and keeps those same runners with Manager set.
        await using var manager = new TaskRunnerManager(Enumerable.Range(0, 1).Select(_ => new CountingRunner()));
        Assert.Same(manager, Assert.Single(manager.TaskRunners).Manager);
    }

    [Fact]
    public async Task StartWhenReadyGivesUpAtItsTimeout()
    {
        await using var manager = new TaskRunnerManager(new CountingRunner());
        // The readiness check is always false and the limit is 100 ms, so the start is cancelled
        // and the dispatcher never runs.
        var start = manager.StartWhenReadyAsync(_ => Task.FromResult(false), TimeSpan.FromMilliseconds(100));
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => start.WaitAsync(TimeSpan.FromSeconds(10)));
        Assert.False(manager.IsDispatcherRunning);
    }

    [Fact]
    public async Task SubtaskShowsInStatusWhileItRuns()
    {
        var runner = new SubtaskRunner();
        await using var manager = new TaskRunnerManager(runner);
        await manager.RunOnceAsync(nameof(SubtaskRunner));
        await runner.Started.Task.WaitAsync(TimeSpan.FromSeconds(10));

        // While the gate is closed, the status lists subtask 7 with its id as text and its
        // description.
        var subtask = Assert.Single(Assert.Single(manager.GetStatus()).Subtasks);
        Assert.Equal("7", subtask.Id);
        Assert.Equal("seven", subtask.Description);

        runner.Gate.SetResult();
        var deadline = DateTime.UtcNow.AddSeconds(10);
        // Polls until the subtask has ended after the gate opened.
        while (runner.IsSubtaskRunning(7) && DateTime.UtcNow < deadline)
            await Task.Delay(20);
        Assert.Empty(Assert.Single(manager.GetStatus()).Subtasks);
    }

    [Fact]
    public void StatusSerializesToBytesAndBack()
    {
        var last = new DateTimeOffset(2026, 1, 2, 3, 4, 5, TimeSpan.Zero);
        // NextRunTime is null and the second subtask has a null description, to check how nulls
        // round-trip.
        ISlimBinarySerializable status = new TaskRunnerStatus("r", last, null,
            [new TaskRunnerSubtaskStatus("a", last, "first"), new TaskRunnerSubtaskStatus("b", last, null)]);
        using var stream = new MemoryStream();
        status.Serialize(stream);
        stream.Position = 0;

        var read = SlimBinaryFormatter.Deserialize<TaskRunnerStatus>(stream);
        Assert.Equal("r", read.TaskRunnerName);
        Assert.Equal(last, read.LastRunTime);
        Assert.Null(read.NextRunTime);
        Assert.Equal(["a", "b"], read.Subtasks.Select(s => s.Id));
        // A null description reads back as an empty string.
        Assert.Equal(["first", ""], read.Subtasks.Select(s => s.Description));
        // Reading must consume exactly what was written.
        Assert.Equal(stream.Length, stream.Position);
    }

    [Fact]
    public void LengthsRoundTripAcrossVarintBoundaries()
    {
        using var stream = new MemoryStream();
        // Values on both sides of the 127/128 step, where a varint with seven value bits per byte
        // needs a second byte, plus 300 and the largest int.
        int[] lengths = [0, 127, 128, 300, int.MaxValue];
        foreach (var l in lengths)
            SlimBinaryFormatter.WriteLength(stream, l);
        stream.Position = 0;
        Assert.Equal(lengths, lengths.Select(_ => SlimBinaryFormatter.ReadLength(stream)));
        // The stream is used up, so another read throws EndOfStreamException.
        Assert.Throws<EndOfStreamException>(() => SlimBinaryFormatter.ReadLength(stream));
    }
}
