/*
 * Static helpers that reach the current request's services through AhHttpContext.Current to stop
 * the host or queue background work. With no current context or no registered service, each call
 * does nothing, though a null work item still throws first.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Privobex.Web;

public static class AhHostingEnvironment
{
    public static void InitiateShutdown()
    {
        AhHttpContext.Current?.NativeContext.RequestServices.GetService<IHostApplicationLifetime>()?.StopApplication();
    }
    public static void QueueBackgroundWorkItem(Func<CancellationToken, Task> workItem)
    {
        ArgumentNullException.ThrowIfNull(workItem, nameof(workItem));

        AhHttpContext.Current?.NativeContext.RequestServices.GetService<IBackgroundTaskQueue>()?.QueueWorkItem(workItem);
    }
    public static void QueueBackgroundWorkItem(Action<CancellationToken> workItem)
    {
        ArgumentNullException.ThrowIfNull(workItem, nameof(workItem));

        AhHttpContext.Current?.NativeContext.RequestServices.GetService<IBackgroundTaskQueue>()?.QueueWorkItem(t =>
        {
            workItem(t);
            // The synchronous work has already run by this point, so the wrapper hands back a
            // completed task.
            return Task.CompletedTask;
        });
    }
}
