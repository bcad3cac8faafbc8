using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

#nullable enable

namespace Privobex.Web;

/// <summary>
/// Runs queued work items on the thread pool, tracks them until they finish, and lets shutdown
/// cancel them and wait for them all.
/// </summary>
internal sealed class BackgroundTaskQueue : IBackgroundTaskQueue
{
    private readonly ConcurrentDictionary<Guid, Task> activeTasks = new();
    private readonly CancellationTokenSource stopToken = new();
    private ILogger? logger;
    private bool started;

    /// <summary>
    /// Must be called before QueueWorkItem, which throws until then; the hosted service calls it
    /// when the host starts.
    /// </summary>
    public void Start(ILogger logger)
    {
        this.started = true;
        this.logger = logger;
    }
    public void QueueWorkItem(Func<CancellationToken, Task> workItem)
    {
        ArgumentNullException.ThrowIfNull(workItem);

        if (!this.started)
            throw new InvalidOperationException("Background Task Queue has not been started.");

        this.StartBackgroundWorkItem(workItem, this.stopToken.Token);
    }

    /// <summary>
    /// Clears started first so no new items are accepted, then cancels the shared token and waits
    /// only for tasks still in activeTasks, until they end or the host's token fires. Items that
    /// end by cancellation or failure are handled where they run, so the wait ends quietly.
    /// </summary>
    public async Task StopAsync(CancellationToken cancellationToken)
    {
        this.started = false;
        this.stopToken.Cancel();

        await Task.WhenAll(this.activeTasks.Values).WaitAsync(cancellationToken).ConfigureAwait(ConfigureAwaitOptions.SuppressThrowing);
    }

    public void Dispose()
    {
        this.stopToken.Dispose();
    }

    /// <summary>
    /// This method is async void, so every exception must be caught here; one that escaped would
    /// not reach any caller.
    /// </summary>
    private async void StartBackgroundWorkItem(Func<CancellationToken, Task> workItem, CancellationToken cancellationToken)
    {
        try
        {
            // If the stop token is already cancelled, Task.Run does not run the item and the await
            // throws OperationCanceledException, which is not logged.
            var task = Task.Run(() => workItem(cancellationToken), cancellationToken);

            var id = Guid.NewGuid();
            try
            {
                // The id is new for every call, so TryAdd cannot collide and TryRemove in the
                // finally always removes this task's own entry.
                this.activeTasks.TryAdd(id, task);
                await task.ConfigureAwait(false);
            }
            finally
            {
                this.activeTasks.TryRemove(id, out _);
            }
        }
        catch (Exception ex)
        {
            // Cancellation during shutdown is expected and stays silent; other failures are logged
            // only if Start has supplied a logger.
            if (ex is not OperationCanceledException)
                this.logger?.LogError(ex, "Error executing background task.");
        }
    }
}
