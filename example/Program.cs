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

app.UseAhWeb();
app.Run();
