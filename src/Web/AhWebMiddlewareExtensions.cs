using Privobex.Diagnostics;
using Privobex.Web.Handlers;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;

#nullable enable

namespace Privobex.Web;

/// <summary>
/// Extension methods for Privobex Web middleware.
/// </summary>
public static class AhWebMiddlewareExtensions
{
    /// <summary>
    /// Enables Privobex Web support for ASP.NET.
    /// </summary>
    /// <param name="builder">Application builder object.</param>
    /// <returns>The application builder.</returns>
    public static IApplicationBuilder UseAhWeb(this IApplicationBuilder builder)
    {
        return builder.UseMiddleware<AhWebMiddleware>();
    }
    /// <summary>
    /// Adds support for queueing and running background tasks.
    /// </summary>
    /// <param name="services">Service collection.</param>
    /// <returns>The service collection.</returns>
    public static IServiceCollection AddBackgroundTaskQueue(this IServiceCollection services)
    {
        // One queue instance is registered as a singleton, so the hosted service and every
        // consumer resolving IBackgroundTaskQueue share the same started state and active task
        // set.
        return services
            .AddSingleton<IBackgroundTaskQueue>(new BackgroundTaskQueue())
            .AddHostedService<BackgroundTaskQueueService>();
    }
}
