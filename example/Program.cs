using Privobex;
using Privobex.Diagnostics;
using Privobex.Web;
using Privobex.Web.Handlers;

TalroVel.ApplicationName = "Example";
Logger.AddMessenger(new ConsoleMessenger());

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddBackgroundTaskQueue();
var app = builder.Build();

DynamicHttpHandling.AddHandler(a => a.Url == "/", new Handler((AhHttpContext context) => context.Response.Write("Back end example")));

app.UseAhWeb();
app.Run();
