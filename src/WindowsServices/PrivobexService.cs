/*
 * Defines a start, stop, pause and continue lifecycle for a background service and adapts it to
 * the Windows service host. Start, Stop, Pause and Continue check the current state under one
 * lock, call the subclass hook and then update IsRunning and the pause flag. Task completes when
 * Stop runs. GetWindowsService wraps one service, or several driven in array order, in a
 * ServiceBase subclass that forwards the host's commands.
 */
using System.Reflection;
using System.Runtime.Versioning;

namespace Privobex.WindowsServices;

/// <summary>
/// Represents an Privobex background process service.
/// </summary>
public abstract class PrivobexService
{
    /// <summary>
    /// Created by each Start and completed by the next Stop, with null on success or with the
    /// exception thrown by OnStop.
    /// </summary>
    private TaskCompletionSource<object?>? taskCompletionSource;
    private bool isPaused;
    /// <summary>
    /// Guards all four lifecycle methods, so they never overlap, and the subclass hooks run while
    /// it is held.
    /// </summary>
    private readonly object stateLock = new();

    protected PrivobexService()
    {
    }

    /// <summary>
    /// Gets the system name of the service.
    /// </summary>
    public abstract string Name { get; }
    /// <summary>
    /// Gets the display name of the service.
    /// </summary>
    public virtual string FriendlyName
    {
        get
        {
            var titleAttr = this.GetType().Assembly.GetCustomAttribute<AssemblyTitleAttribute>();
            // Falls back to Name when the assembly of the service type has no title attribute.
            return titleAttr?.Title ?? this.Name;
        }
    }
    /// <summary>
    /// Gets the description of the service.
    /// </summary>
    public virtual string Description
    {
        get
        {
            var descriptionAttr = this.GetType().Assembly.GetCustomAttribute<AssemblyDescriptionAttribute>();
            // Falls back to FriendlyName, and through it possibly to Name, when no description
            // attribute is present.
            return descriptionAttr?.Description ?? this.FriendlyName;
        }
    }
    /// <summary>
    /// Gets a value indicating whether the service can be paused and continued.
    /// </summary>
    public virtual bool CanPauseAndContinue => false;
    /// <summary>
    /// Gets a task that completes when the service stops.
    /// </summary>
    public Task? Task { get; private set; }
    /// <summary>
    /// Gets a value indicating whether the service is currently running.
    /// </summary>
    public bool IsRunning { get; private set; }

    /// <summary>
    /// Starts the service.
    /// </summary>
    public void Start()
    {
        lock (this.stateLock)
        {
            if (this.IsRunning)
                throw new InvalidOperationException("The service is already running.");

            // The hook runs before any state changes, so if OnStart throws, the service stays
            // stopped, Task keeps its earlier value and Start can be called again.
            this.OnStart();
            this.IsRunning = true;

            this.taskCompletionSource = new TaskCompletionSource<object?>();
            this.Task = this.taskCompletionSource.Task;
        }
    }
    /// <summary>
    /// Stops the service.
    /// </summary>
    public void Stop()
    {
        lock (this.stateLock)
        {
            if (!this.IsRunning)
                throw new InvalidOperationException("The service is already stopped.");

            // If OnStop throws, the finally block still marks the service stopped and unpaused,
            // and Task faults with that exception instead of completing.
            try
            {
                this.OnStop();
            }
            catch (Exception ex)
            {
                this.taskCompletionSource!.TrySetException(ex);
                this.taskCompletionSource = null;
                return;
            }
            finally
            {
                this.IsRunning = false;
                this.isPaused = false;
            }

            this.taskCompletionSource!.TrySetResult(null);
            this.taskCompletionSource = null;
        }
    }
    /// <summary>
    /// Pauses the service.
    /// </summary>
    public void Pause()
    {
        lock (this.stateLock)
        {
            if (!this.IsRunning)
                throw new InvalidOperationException("The service is already stopped.");

            if (this.isPaused)
                throw new InvalidOperationException("The service is already paused.");

            // The state checks come first, so a stopped or already paused service reports that
            // even when pausing is unsupported.
            if (!this.CanPauseAndContinue)
                throw new NotSupportedException("The service does not accept pause commands.");

            this.OnPause();
            this.isPaused = true;
        }
    }
    /// <summary>
    /// Continues the service.
    /// </summary>
    public void Continue()
    {
        lock (this.stateLock)
        {
            if (!this.IsRunning)
                throw new InvalidOperationException("The service is already stopped.");

            if (!this.isPaused)
                throw new InvalidOperationException("The service is already running.");

            if (!this.CanPauseAndContinue)
                throw new NotSupportedException("The service does not accept pause commands.");

            this.OnContinue();
            this.isPaused = false;
        }
    }
    [SupportedOSPlatform("windows")]
    public System.ServiceProcess.ServiceBase GetWindowsService() => new PrivobexWindowsService(this);
    [SupportedOSPlatform("windows")]
    public static System.ServiceProcess.ServiceBase GetWindowsService(params PrivobexService[] services)
    {
        if (services == null)
            throw new ArgumentNullException(nameof(services));

        if (services.Length == 0)
            throw new ArgumentException("At least one service must be specified.");
        else if (services.Length == 1)
            return new PrivobexWindowsService(services[0]);

        // Several services are copied into a new array and combined; a single service gets the
        // simpler wrapper.
        return new CombinedPrivobexWindowsService([..services]);
    }

    protected abstract void OnStart();
    protected abstract void OnStop();

    protected virtual void OnPause()
    {
    }
    protected virtual void OnContinue()
    {
    }

    [SupportedOSPlatform("windows")]
    private sealed class PrivobexWindowsService : System.ServiceProcess.ServiceBase
    {
        private readonly PrivobexService service;

        public PrivobexWindowsService(PrivobexService service)
        {
            this.service = service;
            this.CanPauseAndContinue = service.CanPauseAndContinue;
            this.ServiceName = service.Name;
        }

        /// <summary>
        /// Host commands are forwarded to the wrapped service; the start arguments are not passed
        /// on.
        /// </summary>
        protected override void OnStart(string[] args) => this.service.Start();
        protected override void OnStop() => this.service.Stop();
        protected override void OnPause() => this.service.OnPause();
        protected override void OnContinue() => this.service.OnContinue();
    }

    [SupportedOSPlatform("windows")]
    private sealed class CombinedPrivobexWindowsService : System.ServiceProcess.ServiceBase
    {
        private readonly PrivobexService[] services;

        public CombinedPrivobexWindowsService(PrivobexService[] services)
        {
            this.services = services;
            // The combined wrapper accepts pause and continue only when every member does.
            this.CanPauseAndContinue = services.All(s => s.CanPauseAndContinue);
        }

        protected override void OnStart(string[] args)
        {
            // Services start in array order; if one throws, the ones after it are not started.
            foreach (var service in this.services)
                service.Start();
        }
        protected override void OnStop()
        {
            // Services stop in array order; a member that is not running throws
            // InvalidOperationException, which ends the loop.
            foreach (var service in this.services)
                service.Stop();
        }
        protected override void OnPause()
        {
            foreach (var service in this.services)
                service.Pause();
        }
        protected override void OnContinue()
        {
            foreach (var service in this.services)
                service.Continue();
        }
    }
}
