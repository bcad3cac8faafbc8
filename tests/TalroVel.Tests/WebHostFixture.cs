using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Privobex.Web;
using Privobex.Web.Handlers;
using Xunit;

namespace TalroVel.Tests;

/// <summary>
/// An in-process host joined the way the example host joins the library: background queue,
/// UseAhWeb, and a last middleware that answers what the library hands on.
/// </summary>
public sealed class WebHostFixture : IAsyncLifetime
{
    /// <summary>
    /// Names the application before any test runs, as a host's start does.
    /// </summary>
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void SetApplicationName() => Privobex.TalroVel.ApplicationName = "TestApp";

    public IHost Host { get; private set; } = null!;
    public HttpClient Client { get; private set; } = null!;

    public async Task InitializeAsync()
    {
        this.Host = await new HostBuilder()
            .ConfigureWebHost(web => web
                .UseTestServer()
                .ConfigureServices(services => services.AddBackgroundTaskQueue())
                .Configure(app =>
                {
                    app.UseAhWeb();
                    app.Run(context =>
                    {
                        context.Response.StatusCode = 404;
                        return context.Response.WriteAsync("fallthrough");
                    });
                }))
            .StartAsync();
        this.Client = this.Host.GetTestClient();

        // The test assembly's pages and client resources (ClientResources/), as a host registers its own.
#pragma warning disable CS0618
        DynamicHttpHandling.AddHandler(new Privobex.Web.PageFree.PageFreeHandler(typeof(WebHostFixture).Assembly));
#pragma warning restore CS0618
        DynamicHttpHandling.AddHandler(new AhStaticResourceHandler(new AhStaticResourceSource(typeof(WebHostFixture).Assembly, "/resources/TalroVel.Tests/")));
    }

    public async Task DisposeAsync()
    {
        await this.Host.StopAsync();
        this.Host.Dispose();
    }
}

[CollectionDefinition("Web")]
public sealed class WebCollection : ICollectionFixture<WebHostFixture>
{
}
