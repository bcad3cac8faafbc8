using Privobex;
using Privobex.Diagnostics;
using Privobex.Web;
using Privobex.Web.Handlers;
using Privobex.Web.PageFree;

TalroVel.ApplicationName = "Example";
Logger.AddMessenger(new ConsoleMessenger());

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddBackgroundTaskQueue();
var app = builder.Build();

#pragma warning disable CS0618 // PageFreeHandler is the handler for pages found by their URL attributes
DynamicHttpHandling.AddHandler(new PageFreeHandler(typeof(Program).Assembly));
#pragma warning restore CS0618
DynamicHttpHandling.AddHandler(AhStaticResourceHandler.CreateDefault<ExampleModule>());
DynamicHttpHandling.AddHandler(new Privobex.Web.DP.DpEndPointHandler(typeof(Program).Assembly));

app.UseAhWeb();
app.Run();

/// <summary>
/// Names the example's assembly, whose client resources are served from the site root.
/// </summary>
internal sealed class ExampleModule : PrivobexHttpModule
{
}
