/*
 * Reaches application-wide services through the current request's service provider, either to ask
 * the host lifetime to stop the application or to hand work to a background task queue. Each
 * method resolves its service from HttpContext.Current, so it depends on a current context being
 * available on the calling flow. The Action overload wraps its delegate so the queue always
 * receives the task-returning form.
 */
using System.Threading;
using System.Threading.Tasks;
using Privobex.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace System.Web.Hosting
{
    public static class HostingEnvironment
    {
        public static void InitiateShutdown()
        {
            var hostLifetime = HttpContext.Current.NativeContext.RequestServices.GetService<IHostApplicationLifetime>();
#pragma warning disable CA2000 // Dispose objects before losing scope
            // StopApplication asks the host to begin stopping and returns without waiting for
            // shutdown to finish.
            hostLifetime.StopApplication();
#pragma warning restore CA2000 // Dispose objects before losing scope
        }

        public static void QueueBackgroundWorkItem(Func<CancellationToken, Task> workItem)
        {
            if (workItem is null)
                throw new ArgumentNullException(nameof(workItem));

            var queue = HttpContext.Current.NativeContext.RequestServices.GetService<IBackgroundTaskQueue>();
            queue.QueueWorkItem(workItem);
        }

        public static void QueueBackgroundWorkItem(Action<CancellationToken> workItem)
        {
            if (workItem is null)
                throw new ArgumentNullException(nameof(workItem));

            var queue = HttpContext.Current.NativeContext.RequestServices.GetService<IBackgroundTaskQueue>();
            // The action runs synchronously inside the wrapper, and an exception it throws leaves
            // the lambda before any task is returned.
            queue.QueueWorkItem(t =>
            {
                workItem(t);
                return Task.CompletedTask;
            });
        }
    }
}
