/*
 * Covers the service state machine and extension assembly loading. RecordingService logs each
 * lifecycle hook so the tests can check the call order, and it can be told to refuse pausing or to
 * throw from OnStop. The extension test loads this very test assembly into a separate
 * ExtensionLoadContext. It then checks which types come from the new context and which from the
 * core assembly.
 */
using System.Reflection;
using System.Runtime.Loader;
using Privobex;
using Privobex.Extensibility;
using Privobex.WindowsServices;
using Xunit;

namespace TalroVel.Tests;

public class ServiceAndExtensionTests
{
    /// <summary>
    /// canPause feeds CanPauseAndContinue; failOnStop makes OnStop throw after it has recorded
    /// "stop".
    /// </summary>
    private sealed class RecordingService(bool canPause, bool failOnStop = false) : PrivobexService
    {
        public readonly List<string> Calls = [];
        public override string Name => "rec";
        public override bool CanPauseAndContinue => canPause;
        protected override void OnStart() => this.Calls.Add("start");
        protected override void OnStop()
        {
            this.Calls.Add("stop");
            if (failOnStop)
                throw new InvalidOperationException("stop failed");
        }
        protected override void OnPause() => this.Calls.Add("pause");
        protected override void OnContinue() => this.Calls.Add("continue");
    }

    [Fact]
    public async Task ServiceRunsThroughStartPauseContinueStop()
    {
        var service = new RecordingService(canPause: true);
        service.Start();
        Assert.True(service.IsRunning);
        // Each repeated transition throws InvalidOperationException, and the expected call list
        // below shows that no extra hook call is recorded for it.
        Assert.Throws<InvalidOperationException>(service.Start);

        service.Pause();
        Assert.Throws<InvalidOperationException>(service.Pause);
        service.Continue();
        Assert.Throws<InvalidOperationException>(service.Continue);

        // Task is read before Stop so the test can await the run that Stop ends.
        var task = service.Task!;
        service.Stop();
        await task;
        Assert.False(service.IsRunning);
        Assert.Throws<InvalidOperationException>(service.Stop);

        // A stop clears the paused state, so the service started again can pause.
        service.Start();
        service.Pause();
        service.Stop();
        service.Start();
        service.Pause();
        Assert.Equal(["start", "pause", "continue", "stop", "start", "pause", "stop", "start", "pause"], service.Calls);
    }

    [Fact]
    public async Task ServiceRefusesPauseWhenUnsupportedAndFaultsTaskWhenStopFails()
    {
        var service = new RecordingService(canPause: false, failOnStop: true);
        service.Start();
        // With CanPauseAndContinue false, Pause throws NotSupportedException rather than
        // InvalidOperationException.
        Assert.Throws<NotSupportedException>(service.Pause);
        var task = service.Task!;
        // Stop itself returns here; OnStop's exception surfaces through the awaited Task, and
        // IsRunning is already false.
        service.Stop();
        Assert.False(service.IsRunning);
        await Assert.ThrowsAsync<InvalidOperationException>(() => task);
    }

    [Fact]
    public void ExtensionLoadContextLoadsOwnCopyButSharesRedirectedAssemblies()
    {
        var path = typeof(ServiceAndExtensionTests).Assembly.Location;
        // Core is the assembly holding TaskRunner and PrivobexService.
        var manager = new PrivobexExtensionsManager(new ExtensionsManagerConfiguration
        {
            Core = typeof(TaskRunner).Assembly,
            RedirectedAssemblyNames = ["TalroVel"]
        });
        var context = new ExtensionLoadContext(path, manager);
        try
        {
            var extension = context.LoadFromAssemblyPath(path);
            Assert.Same(context, AssemblyLoadContext.GetLoadContext(extension));

            var type = extension.GetType(typeof(RecordingService).FullName!)!;
            Assert.NotSame(typeof(RecordingService), type);
            // The base type is the very same Type object, so the extension's copy still derives
            // from the host's PrivobexService.
            Assert.Same(typeof(PrivobexService), type.BaseType);

            // The context loads its own copy of xunit rather than handing back the host's.
            var xunit = context.LoadFromAssemblyName(typeof(FactAttribute).Assembly.GetName());
            Assert.Same(context, AssemblyLoadContext.GetLoadContext(xunit));
        }
        finally
        {
            // Unload runs in finally, so the context is released even when an assertion fails.
            context.Unload();
        }
    }
}
