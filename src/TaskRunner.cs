using System.Collections.Immutable;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Privobex.Diagnostics;

namespace Privobex;

/// <summary>
/// Describes a background task that supports time-interval and event-based execution.
/// </summary>
public abstract class TaskRunner : ILogSink
{
    private volatile bool active;
    private bool isInitialized;

    /// <summary>
    /// Gets the interval at which the task should be run.
    /// </summary>
    public abstract TimeSpan TimedInterval { get; }

    /// <summary>
    /// Gets the delay after the dispatcher timer starts to allow the first tick to be fired.
    /// </summary>
    public virtual TimeSpan StartupDelay { get; } = TimeSpan.Zero;

    /// <summary>
    /// Gets the time this task was last run.
    /// </summary>
    public DateTime? LastRunTime { get; private set; }
    /// <summary>
    /// Gets the last time this task was dispatched. This property is for task runner manager use only and can be used to determine workload variances.
    /// </summary>
    public DateTime? LastDispatchTime { get; internal set; }

    /// <summary>
    /// Gets the name of the task.
    /// </summary>
    public string DisplayName => this.GetType().GetCustomAttribute<DisplayNameAttribute>()?.DisplayName ?? this.GetType().Name;
    /// <summary>
    /// Gets an optional description of the task.
    /// </summary>
    public string Description => this.GetType().GetCustomAttribute<DescriptionAttribute>()?.Description;
    /// <summary>
    /// Gets a category for the logger.
    /// </summary>
    public string LogCategory => this.GetType().GetCustomAttribute<CategoryAttribute>()?.Category ?? this.GetType().Name;

    /// <summary>
    /// Gets a value indicating if this task should only run when on the primary node.
    /// </summary>
    public virtual bool ExecuteOnlyWhenPrimary => true;

    /// <summary>
    /// Gets the manager that is running this task runner.
    /// </summary>
    public TaskRunnerManager Manager { get; internal set; }

    /// <summary>
    /// Asynchronously tries to execute the task immediately.
    /// </summary>
    /// <param name="arguments">Optional arguments provided by an event trigger.</param>
    /// <param name="cancellationToken">Token to observe for cancellation.</param>
    /// <returns>The dispatched task, or a completed task if the task runner is already active.</returns>
    public Task RunOnceAsync(object? arguments = null, CancellationToken cancellationToken = default)
    {
        // A null from TryDispatch means the runner is already active or could not be scheduled.
        // Either way the caller gets a completed task.
        return this.TryDispatch(arguments, cancellationToken) ?? Task.CompletedTask;
    }
    /// <summary>
    /// Handles a log message that should be sent to the Logger.
    /// </summary>
    /// <param name="message">The message to handle.</param>
    /// <remarks>When implementing, consider using <see cref="Logger.CreateTemplate(string?, object[])"/> as the message template parameter.</remarks>
    public virtual void Log(IMessage message) => Logger.Log(message, Logger.CreateTemplate(this.LogCategory));
    /// <summary>
    /// Gets any currently-active subtasks.
    /// </summary>
    /// <returns>An array of the active subtasks.</returns>
    public virtual ImmutableArray<ITaskRunnerSubtask> GetSubtasks()
    {
        return [];
    }

    /// <summary>
    /// Initializes this task runner before Execute is called for the first time.
    /// </summary>
    /// <param name="cancellationToken">Token to observe for cancellation.</param>
    /// <returns>A task that represents the initialization.</returns>
    protected virtual Task InitializeAsync(CancellationToken cancellationToken) => Task.CompletedTask;

    /// <summary>
    /// Asynchronously executes the task.
    /// </summary>
    /// <param name="arguments">Optional arguments provided by an event trigger.</param>
    /// <param name="cancellationToken">Token to observe for stop requests.</param>
    protected abstract Task RunAsync(object? arguments, CancellationToken cancellationToken);

    internal Task TryDispatch(object? args, CancellationToken cancellationToken)
    {
        // This atomically flips active from false to true. It returns true when the runner was
        // already active, so at most one run per runner is in flight at a time.
        if (Interlocked.CompareExchange(ref this.active, true, false))
            return null;

        try
        {
            // Task.Run keeps the synchronous start of RunAsync off the caller's thread.
            return Task.Run(() => RunInternalAsync(args, cancellationToken));
        }
        catch
        {
            // If scheduling throws, the flag is cleared so a later dispatch is not blocked
            // forever.
            this.active = false;
            return null;
        }
    }

    private async Task RunInternalAsync(object? args, CancellationToken cancellationToken)
    {
        try
        {
            // The token is linked so both a manager stop and the caller's cancellation reach the
            // run. With no manager, the default token never cancels.
            using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(this.Manager?.StopToken ?? default, cancellationToken);

            // if the task runner has never been initialized,
            // run the initializer and mark the task runner as ready
            if (!this.isInitialized)
            {
                this.LogDebug($"Initializing {this.DisplayName}...");
                // If InitializeAsync throws, isInitialized stays false and the next dispatch tries
                // initialization again.
                await this.InitializeAsync(linkedCts.Token).ConfigureAwait(false);
                this.isInitialized = true;
                this.LogDebug($"{this.DisplayName} initialized.");
            }

            // This is set before RunAsync, so it records the start of the attempt even when the
            // run then fails.
            this.LastRunTime = DateTime.UtcNow;
            this.LogInformation($"Running {this.DisplayName}...");
            await this.RunAsync(args, linkedCts.Token).ConfigureAwait(false);
            this.LogDebug($"{this.DisplayName} completed.");
        }
        catch (Exception ex)
        {
            // Cancellation from a stop or from the caller is expected and is not logged as an
            // error.
            if (ex is not OperationCanceledException)
                this.LogError($"Unhandled exception: " + ex.Message, ex);
        }
        finally
        {
            // The flag is cleared in finally, so any outcome frees the runner for its next
            // dispatch.
            this.active = false;
        }
    }
}
