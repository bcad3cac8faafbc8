/*
 * Hosted service that ties the background queue to the host's lifetime. Starting it logs and
 * starts the queue; stopping it logs and passes the host's token to the queue's StopAsync;
 * disposing it disposes the queue.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

#nullable enable

namespace Privobex.Web;

internal sealed class BackgroundTaskQueueService : IHostedService, IDisposable
{
    private readonly IBackgroundTaskQueue queue;
    private readonly ILogger<BackgroundTaskQueueService> logger;

    public BackgroundTaskQueueService(IBackgroundTaskQueue queue, ILogger<BackgroundTaskQueueService> logger)
    {
        this.queue = queue;
        this.logger = logger;
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        this.logger.LogInformation("Background Task Queue is starting.");
        // Until this runs, QueueWorkItem throws, and the logger given here is the one that records
        // work item failures.
        this.queue.Start(this.logger);
        return Task.CompletedTask;
    }
    public Task StopAsync(CancellationToken cancellationToken)
    {
        this.logger.LogInformation("Background Task Queue is stopping.");
        return this.queue.StopAsync(cancellationToken);
    }
    public void Dispose()
    {
        this.queue.Dispose();
    }
}
