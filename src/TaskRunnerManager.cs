using System.Collections.Concurrent;
using System.Collections.Frozen;
using System.Collections.Immutable;
using Privobex.Diagnostics;

namespace Privobex;

/// <summary>
/// Runs TaskRunner implementations in the background.
/// </summary>
public class TaskRunnerManager : IAsyncDisposable
{
    private readonly FrozenDictionary<string, TaskRunner> taskRunners;
    private readonly PeriodicTimer dispatcherTimer;
    private Task? dispatcherTask;
    private bool disposed;
    private CancellationTokenSource stopToken = new();
    /// <summary>
    /// holds the task runners that are waiting to be executed and their associated 'run at' time.
    /// </summary>
    private readonly PriorityQueue<TaskRunner, DateTime> queue = new();

    /// <summary>
    /// Initializes anew instance of the <see cref="TaskRunnerManager"/> class.
    /// </summary>
    /// <param name="taskRunners">The task runners to manage.</param>
    /// <exception cref="ArgumentNullException">Thrown if taskRunners is null.</exception>
    public TaskRunnerManager(params IEnumerable<TaskRunner> taskRunners)
    {
        ArgumentNullException.ThrowIfNull(taskRunners);
        // Enumerated once, so a lazy sequence gives the same runner instances to every step below.
        taskRunners = [.. taskRunners];

        // ToFrozenDictionary throws on duplicate keys, so two runners with the same DisplayName
        // cannot be registered together. Lookups are exact and case-sensitive.
        this.taskRunners = taskRunners.ToFrozenDictionary(t => t.DisplayName);

        foreach (var taskRunner in taskRunners)
            taskRunner.Manager = this;


        // Min throws on an empty sequence, so at least one runner is required even though the
        // result is then replaced.
        var tickInterval = taskRunners.Min(r => r.TimedInterval);

        // always tick every 5s
        tickInterval = TimeSpan.FromSeconds(5);

        // The tick is 5 s whatever the intervals are. A runner with a 1 s interval is still
        // dispatched at most once per tick.
        this.TickInterval = tickInterval;

        // The timer is created once and disposed with the manager, so the loop cannot tick again
        // after disposal.
        this.dispatcherTimer = new PeriodicTimer(this.TickInterval);
    }

    /// <summary>
    /// Gets the TaskRunner with the specified display name.
    /// </summary>
    /// <param name="taskRunnerName">Name of the task runner to retrieve.</param>
    /// <returns>The corresponding <see cref="TaskRunner"/>, or <see langword="null"/> if not found.</returns>
    public TaskRunner? this[string taskRunnerName] => this.taskRunners.TryGetValue(taskRunnerName, out var t) ? t : null;

    /// <summary>
    /// Gets the tick interval to check for new taskRunners.
    /// </summary>
    public TimeSpan TickInterval { get; }

    /// <summary>
    /// Gets the time the manager was started.
    /// </summary>
    public DateTime? StartTime { get; private set; }

    /// <summary>
    /// Gets all of the available task runners.
    /// </summary>
    public IEnumerable<TaskRunner> TaskRunners => this.taskRunners.Values;

    /// <summary>
    /// Gets whether the dispatcher is running.
    /// </summary>
    public bool IsDispatcherRunning => this.dispatcherTask is { IsCompleted: false };

    /// <summary>
    /// Gets whether this node is the primary node.
    /// </summary>
    public virtual bool IsPrimary => false;

    /// <summary>
    /// Gets the maximum number of concurrent tasks taskRunners.
    /// </summary>
    public virtual int MaxConcurrency => 4;

    /// <summary>
    /// Gets the stop token used to gracefully stop the dispatcher.
    /// </summary>
    internal CancellationToken StopToken => this.stopToken.Token;

    /// <summary>
    /// Gets the status of the task runner manager and internal taskRunners.
    /// </summary>
    /// <returns>The status.</returns>
    public ImmutableArray<TaskRunnerStatus> GetStatus()
    {
        // After disposal an empty status is returned instead of throwing.
        if (this.disposed)
            return [];

        var builder = ImmutableArray.CreateBuilder<TaskRunnerStatus>(this.taskRunners.Count);

        foreach (var kvp in this.taskRunners)
        {
            var taskRunner = kvp.Value;
            // Before the first Start, StartTime is null, so this yields default(DateTime) plus
            // StartupDelay.
            var dueTime = this.GetDueTime(taskRunner);
            var subtasks = taskRunner.GetSubtasks().Select(s => new TaskRunnerSubtaskStatus(s.Id, s.StartTime, s.Description));
            // The DateTime values convert implicitly to DateTimeOffset. The UTC times set in this
            // code convert with a zero offset.
            builder.Add(new TaskRunnerStatus(taskRunner.DisplayName, taskRunner.LastRunTime, dueTime, subtasks));
        }

        return builder.ToImmutable();
    }

    /// <summary>
    /// Gradually tries to start the task runner via the supplied canStartAsync delegate.
    /// If the delegate returns false, the task runner will waits 5s and try again in a loop,
    /// otherwise, <see cref="Start"/> is automatically called.
    /// </summary>
    /// <param name="canStartAsync">An async function that return a value indicating whether the task runner should be started.</param>
    /// <param name="cancellationToken">Token to observe for cancellation.</param>
    public virtual async Task StartWhenReadyAsync(Func<CancellationToken, Task<bool>> canStartAsync, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(canStartAsync);
        ObjectDisposedException.ThrowIf(this.disposed, this);

        // The delay between attempts observes the token, so a timeout or cancellation ends the
        // loop with an OperationCanceledException even if canStartAsync ignores it.
        while (!await canStartAsync(cancellationToken).ConfigureAwait(false))
        {
            await Task.Delay(TimeSpan.FromSeconds(5), cancellationToken).ConfigureAwait(false);
        }

        this.Start();
    }

    /// <summary>
    /// Gradually tries to start the task runner via the supplied canStartAsync delegate.
    /// If the delegate returns false, the task runner will waits 5s and try again in a loop,
    /// otherwise, <see cref="Start"/> is automatically called.
    /// </summary>
    /// <param name="canStartAsync">An async function that returns a value indicating whether the task runner should be started.</param>
    /// <param name="timeout">The timeout for the loop.</param>
    public async Task StartWhenReadyAsync(Func<CancellationToken, Task<bool>> canStartAsync, TimeSpan timeout)
    {
        ObjectDisposedException.ThrowIf(this.disposed, this);

        // The timeout starts counting when this overload is called, not after the first failed
        // check.
        using var cts = new CancellationTokenSource(timeout);
        await this.StartWhenReadyAsync(canStartAsync, cts.Token).ConfigureAwait(false);
    }
    /// <summary>
    /// Gradually tries to start the task runner via the supplied canStartAsync delegate.
    /// If the delegate returns false, the task runner will waits 5s and try again in a loop,
    /// otherwise, <see cref="Start"/> is automatically called.
    /// </summary>
    /// <param name="canStartAsync">An async function that returns a value indicating whether the task runner should be started.</param>
    /// <param name="timeout">The timeout for the loop.</param>
    /// <param name="cancellationToken">Token to observe for cancellation.</param>
    public async Task StartWhenReadyAsync(Func<CancellationToken, Task<bool>> canStartAsync, TimeSpan timeout, CancellationToken cancellationToken)
    {
        ObjectDisposedException.ThrowIf(this.disposed, this);

        using var cts = new CancellationTokenSource(timeout);
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(cts.Token, cancellationToken);

        await this.StartWhenReadyAsync(canStartAsync, linked.Token).ConfigureAwait(false);
    }
    /// <summary>
    /// Start the task runner manager.
    /// </summary>
    public virtual void Start()
    {
        ObjectDisposedException.ThrowIf(this.disposed, this);

        // A new loop starts only when there is none or the previous one has completed. Calling
        // Start while it is running does nothing.
        if (this.dispatcherTask?.IsCompleted != false)
        {
            // TryReset fails once the source has been cancelled. Replacing it keeps the new loop
            // from starting with a cancelled token.
            if (!this.stopToken.TryReset())
            {
                // reset failed → replace it
                this.stopToken.Dispose();
                this.stopToken = new CancellationTokenSource();
            }

            // The loop runs synchronously up to its first await, so StartTime and the queue are
            // set before Start returns.
            this.dispatcherTask = this.DispatcherLoopAsync();
        }
    }

    /// <summary>
    /// Gracefully stops the task runner manager and waits for active tasks to complete.
    /// </summary>
    public virtual async Task StopAsync()
    {
        ObjectDisposedException.ThrowIf(this.disposed, this);
        if (this.dispatcherTask?.IsCompleted == false)
        {
            // Cancelling makes WaitForNextTickAsync throw, which is swallowed below. Only the loop
            // task is awaited; runs already dispatched see the cancelled token through their
            // linked source.
            await this.stopToken.CancelAsync().ConfigureAwait(false);

            try
            {
                await this.dispatcherTask.ConfigureAwait(false);
            }
            catch
            {
                // swallow cancellation or dispatcher exceptions
            }
        }
    }

    /// <summary>
    /// Asynchronously executes a specified task taskRunner by its display name, immediately.
    /// </summary>
    /// <param name="taskRunnerName">Name of the task runner to execute.</param>
    /// <param name="arguments">Optional arguments to pass to the task runner.</param>
    /// <returns>A task that represents the execution operation.</returns>
    public Task RunOnceAsync(string taskRunnerName, object? arguments = null)
    {
        ArgumentException.ThrowIfNullOrEmpty(taskRunnerName);
        ObjectDisposedException.ThrowIf(this.disposed, this);

        var taskRunner = this[taskRunnerName];
        if (taskRunner is not null)
        {
            // A manual run still links to the manager's stop token inside RunInternalAsync. It
            // does not touch LastDispatchTime, so the timed schedule is unchanged.
            return taskRunner.RunOnceAsync(arguments);
        }
        else
        {
            Logger.Warning("Attempted to trigger unknown task runner: " + taskRunnerName);
            return Task.CompletedTask;
        }
    }
    /// <summary>
    /// Executes a specified task taskRunner by its display name, immediately, without waiting for it to complete.
    /// </summary>
    /// <param name="taskRunnerName">Name of the task runner to execute.</param>
    /// <param name="arguments">Optional arguments to pass to the task runner.</param>
    public void TriggerOnce(string taskRunnerName, object? arguments = null)
    {
        ArgumentException.ThrowIfNullOrEmpty(taskRunnerName);
        ObjectDisposedException.ThrowIf(this.disposed, this);

        // the task runner will handle swallowing the exception if it happens
        _ = Task.Run(() => RunOnceAsync(taskRunnerName, arguments));
    }

    /// <summary>
    /// Synchronously disposes of the <see cref="TaskRunnerManager"/>.
    /// The dispatcher is signaled to cancel, but this method does not wait for dispatched tasks to complete.
    /// </summary>
    public void Dispose()
    {
        if (!disposed)
        {
            // Cancel comes before Dispose so the loop observes the stop and does not wait on a
            // disposed source.
            stopToken.Cancel();
            stopToken.Dispose();
            dispatcherTimer.Dispose();
            disposed = true;
        }
    }

    /// <summary>
    /// Asynchronously disposes of the <see cref="TaskRunnerManager"/> by cancelling the dispatcher
    /// and releasing resources. This method does not wait for dispatched tasks to complete.
    /// </summary>
    /// <returns>A task that represents the asynchronous dispose operation.</returns>
    public async ValueTask DisposeAsync()
    {
        if (!disposed)
        {
            // Same order as Dispose: cancel, then release the token and timer.
            await this.stopToken.CancelAsync().ConfigureAwait(false);
            this.stopToken.Dispose();
            this.dispatcherTimer.Dispose();
            disposed = true;
        }
    }

    /// <summary>
    /// Core dispatch loop. Only attempts to dispatch tasks that are due, using a priority queue keyed by next due time.
    /// </summary>
    private async Task DispatcherLoopAsync()
    {
        StartTime = DateTime.UtcNow;

        // Clearing drops entries left by an earlier loop, so a restart does not hold duplicate
        // runners.
        this.queue.Clear();

        // prime the queue
        foreach (var task in this.taskRunners.Values)
        {
            // Resetting makes the first due time come from the new StartTime. Example: start at
            // 12:00:00 with a StartupDelay of 30 s gives a due time of 12:00:30, handled on the
            // first tick at or after that.
            task.LastDispatchTime = null;
            var dueTime = this.GetDueTime(task);
            this.queue.Enqueue(task, dueTime);
        }

        var active = new List<Task>();

        // process
        while (await dispatcherTimer.WaitForNextTickAsync(this.stopToken.Token))
        {
            // prune finished dispatches
            active.RemoveAll(static t => t.IsCompleted);

            // One tick dispatches every runner that is due, not just one.
            while (!stopToken.IsCancellationRequested)
            {
                // ask queue for next item
                if (!TryGetNextDueTask(out var next))
                {
                    // The queue is ordered by due time, so if the head is not due, nothing else
                    // is.
                    break;
                }

                // enforce max concurrency
                if (active.Count >= this.MaxConcurrency)
                {
                    // we can't continue yet, wait for the next item to finish executing
                    var completed = await Task.WhenAny(active);
                    // This blocks the loop until one run finishes; no later ticks are processed
                    // while it waits.
                    active.Remove(completed);
                }

                // This is set even when the runner is skipped as non-primary or is still active.
                // Such runners move on by their interval instead of being retried every tick.
                next.LastDispatchTime = DateTime.UtcNow;
                if (!next.ExecuteOnlyWhenPrimary || this.IsPrimary)
                {
                    var dispatchTask = next.TryDispatch(null, this.stopToken.Token);
                    // A null result (already active) or an already completed task is not counted
                    // against MaxConcurrency.
                    if (dispatchTask is { IsCompleted: false })
                        active.Add(dispatchTask);
                }
                // always requeue; just wait until its next due time.
                var rescheduledTime = this.GetDueTime(next);
                // Every runner is re-enqueued, so each stays in the queue for the loop's whole
                // lifetime.
                this.queue.Enqueue(next, rescheduledTime);
            }
        }
    }

    /// <summary>
    /// Pops the next due task from the queue (if any are ready).
    /// If the next item is not yet due, pushes it back and returns false.
    /// </summary>
    private bool TryGetNextDueTask(
        [System.Diagnostics.CodeAnalysis.MaybeNullWhen(false)] out TaskRunner next)
    {
        // A single now is used for both checks, so the peek and the recheck agree.
        var now = DateTime.UtcNow;
        next = null;

        // peek to see who's first in line
        if (this.queue.TryPeek(out var candidate, out var dueTime)
            && now >= dueTime)
        {
            // Pop it out, because it's ready
            next = this.queue.Dequeue();
        }

        // if we found something but it wasn't ready, push it back
        if (next is not null)
        {
            // The due time is recomputed from the runner's current state rather than trusting the
            // priority stored at enqueue time.
            var actualDue = this.GetDueTime(next);
            if (actualDue > now)
            {
                // whoops, re-enqueue and signal nothing is ready
                this.queue.Enqueue(next, actualDue);
                next = null;
            }
        }

        return next is not null;
    }

    /// <summary>
    /// Calculates the next due time for a given taskRunner, based on LastDispatchTime or StartTime.
    /// </summary>
    private DateTime GetDueTime(TaskRunner taskRunner)
    {
        // Task was already run at least once, schedule based on interval
        try
        {
            if (taskRunner.LastDispatchTime is not null)
            {
                var interval = taskRunner.TimedInterval;
                // Example: dispatched at 12:00:00 with an interval of 0 gives a next due time of
                // 12:00:05.
                if (interval <= TimeSpan.Zero)
                {
                    // if TaskRunner.TimedInterval returns zero, it shouldn't be added to the Manager
                    // since we can't handle it, use an arbitrary delay instead
                    interval = TimeSpan.FromSeconds(5);
                }

                // The schedule is based on dispatch time, not completion, so a long run does not
                // push later runs back.
                return taskRunner.LastDispatchTime.GetValueOrDefault() + interval;
            }
            else
            {
                // First run: apply startup delay from manager start
                return this.StartTime.GetValueOrDefault() + taskRunner.StartupDelay;
            }
        }
        catch
        {
            // paranoid, don't let anything prevent any task runners from running
            return DateTime.UtcNow + TimeSpan.FromSeconds(30);
        }
    }
}
