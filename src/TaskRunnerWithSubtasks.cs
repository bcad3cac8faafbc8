/*
 * Runs keyed subtasks for a task runner and tracks each one in a concurrent dictionary for as long
 * as its delegate runs. RunSubtaskAsync and StartSubtask both lead into RunSubtaskInternalAsync.
 * That method registers a SubtaskContext under the key, runs the delegate, logs any failure other
 * than cancellation and then removes the key. GetSubtasks and IsSubtaskRunning read the same
 * dictionary.
 */
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Runtime.InteropServices;
using Privobex.Diagnostics;

namespace Privobex;

public abstract class TaskRunnerWithSubtasks<TKey> : TaskRunner where TKey : IEquatable<TKey>
{
    /// <summary>
    /// Holds only the subtasks in progress, keyed by id, so at most one subtask per id runs at a
    /// time.
    /// </summary>
    private readonly ConcurrentDictionary<TKey, SubtaskContext> subtasks = new();

    protected TaskRunnerWithSubtasks()
    {
    }

    public override ImmutableArray<ITaskRunnerSubtask> GetSubtasks() => [.. this.subtasks.Values];

    public bool IsSubtaskRunning(TKey id) => this.subtasks.ContainsKey(id);

    protected Task RunSubtaskAsync(SubtaskOptions options, CancellationToken cancellationToken = default) => RunSubtaskInternalAsync(options, background: false, cancellationToken);
    protected Task RunSubtaskAsync(TKey id, Func<SubtaskContext, Task> runAsync, string description, object? logContext = null, CancellationToken cancellationToken = default)
        => RunSubtaskAsync(new SubtaskOptions(id, runAsync, description, logContext), cancellationToken);

    protected void StartSubtask(SubtaskOptions options) => _ = RunSubtaskInternalAsync(options, background: true, cancellationToken: default);
    protected void StartSubtask(TKey id, Func<SubtaskContext, Task> runAsync, string description, object? logContext = null)
        => StartSubtask(new SubtaskOptions(id, runAsync, description, logContext));

    private async Task RunSubtaskInternalAsync(SubtaskOptions options, bool background, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(options);

        // The subtask token cancels when either the manager's stop token or the caller's token
        // does; with no manager only the caller's token counts. The source is disposed when the
        // method ends, after the entry has been removed.
        using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(Manager?.StopToken ?? default, cancellationToken);

        var context = new SubtaskContext(options.Id, options.Description, Logger.CreateTemplate(LogCategory, options.LogContext), linkedCts.Token);
        // A duplicate id is ignored: the call returns a completed task without running the
        // delegate or reporting anything.
        if (!this.subtasks.TryAdd(options.Id, context))
            return;

        try
        {
            // Registration above runs synchronously, so IsSubtaskRunning is already true when
            // StartSubtask returns, while the yield keeps the delegate from running inside the
            // StartSubtask call.
            if (background)
                await Task.Yield();

            await options.RunAsync(context).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            if (ex is not OperationCanceledException)
                context.LogError("Unhandled exception: " + ex.Message, ex);
        }
        finally
        {
            // Runs on success, failure and cancellation alike, which frees the id for reuse.
            this.subtasks.TryRemove(options.Id, out _);
        }
    }

    protected sealed record SubtaskOptions(
        TKey Id,
        Func<SubtaskContext, Task> RunAsync,
        string Description,
        object? LogContext
    );

    protected sealed class SubtaskContext : ILogSink, ITaskRunnerSubtask
    {
        internal SubtaskContext(TKey id, string description, IMessage logTemplate, CancellationToken cancellationToken)
        {
            this.Id = id;
            this.Description = description;
            this.LogTemplate = logTemplate;
            this.CancellationToken = cancellationToken;
        }

        public TKey Id { get; }
        public string Description { get; set; }
        public IMessage LogTemplate { get; }
        public CancellationToken CancellationToken { get; }
        public DateTimeOffset StartTime { get; } = DateTimeOffset.Now;

        /// <summary>
        /// Exposes the key as a string for the untyped interface; a null ToString result becomes an
        /// empty string.
        /// </summary>
        string ITaskRunnerSubtask.Id => this.Id.ToString() ?? string.Empty;

        public void Log(IMessage message) => Logger.Log(message, this.LogTemplate);
    }
}
