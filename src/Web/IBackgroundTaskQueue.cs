using Microsoft.Extensions.Logging;

namespace Privobex.Web;

/// <summary>
/// Runs work items in the background, outside the request that queued them.
/// </summary>
public interface IBackgroundTaskQueue : IDisposable
{
    void Start(ILogger logger);
    void QueueWorkItem(Func<CancellationToken, Task> workItem);
    Task StopAsync(CancellationToken cancellationToken);
}
