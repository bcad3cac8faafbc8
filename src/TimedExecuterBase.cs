/*
 * Runs a subclass's Execute on a thread-pool timer that is armed for one shot at a time and
 * rearmed only after each run ends, so runs never overlap. Start and Stop wrap StartInternal and
 * StopInternal in the Starting/Started and Stopping/Stopped events. ExecuteMethodHost is the timer
 * callback: it reads Throttle before a run to decide whether to run at all, and again after it to
 * stop or schedule the next one. lockObject guards the run flags and the timer across Start, Stop,
 * RunOnce and the callback. Subclasses record their subtasks in runningTasks, which GetStatus
 * copies along with the run times.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using Privobex.Diagnostics;

namespace Privobex
{
    [Obsolete("Use TaskRunner instead.", true)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public abstract class TimedExecuterBase : IDisposable, ILogger
    {
        /// <summary>
        /// Shared by all instances and only ever grown, by 4 for each instance, in the Lazy set up
        /// in the constructor.
        /// </summary>
        private static int defaultStartupDelay;

        /// <summary>
        /// Guards continueRunning, executing, runOnceRequested and taskTimer, so Start, Stop,
        /// RunOnce and the timer callback see them consistently.
        /// </summary>
        private readonly object lockObject = new object();
        private Timer taskTimer;
        private Lazy<string> getCategoryName;
        private Lazy<int> getRandomStartupTime;

        /// <summary>
        /// Cleared by Stop, by Dispose, by a Throttle of zero before a run or by a negative
        /// Throttle after one.
        /// </summary>
        internal bool continueRunning = true;
        // Set under the lock while Execute runs; a RunOnce meanwhile is kept for when it ends.
        private bool executing;
        /// <summary>
        /// Set by RunOnce while executing is true; the callback consumes it by rearming with a due
        /// time of zero instead of Throttle seconds.
        /// </summary>
        private bool runOnceRequested;
        /// <summary>
        /// Written by subclasses through UpdateTaskInfo and TaskComplete while Execute runs, and
        /// read by GetStatus from other threads.
        /// </summary>
        private ConcurrentDictionary<object, TimedExecuterTask> runningTasks = new ConcurrentDictionary<object, TimedExecuterTask>();
        private Random random = new Random();

        protected TimedExecuterBase()
        {
            // Strips a trailing "Executer": "MailExecuter" gives "Mail", but "Executer" alone is
            // kept whole because the length must exceed the suffix. A null or empty Name gives
            // null. PublicationOnly lets racing threads each compute the value, and the first
            // result is kept.
            this.getCategoryName = new Lazy<string>(
                () =>
                {
                    string str = this.Name;
                    if (string.IsNullOrEmpty(str))
                        return null;
                    if (str.EndsWith("Executer") && str.Length > "Executer".Length)
                        return str.Substring(0, str.Length - "Executer".Length);
                    return str;
                },
                LazyThreadSafetyMode.PublicationOnly
            );

            // Lazy caches the result, so the add runs once per instance: the first executer whose
            // StartupDelay is read gets 4, the second 8 and the third 12, and their first runs are
            // staggered by that many seconds.
            this.getRandomStartupTime = new Lazy<int>(
                () => Interlocked.Add(ref defaultStartupDelay, 4)
            );
        }

        public event EventHandler Starting;

        public event EventHandler Started;

        public event EventHandler Stopping;

        public event EventHandler Stopped;

        public event UnhandledExceptionEventHandler UnhandledException;

        public event EventHandler<LogMessageEventArgs> MessageLogged;

        public bool IsRunning => this.continueRunning;

        public virtual string Name => this.GetType().Name;

        public virtual string LogCategory => this.getCategoryName.Value;

        /// <summary>
        /// TimedExecuterManager.RunOnce checks this; while it is false the manager only logs a
        /// warning and never calls RunOnce.
        /// </summary>
        public virtual bool AllowTrigger => false;

        /// <summary>
        /// Set in UTC before Execute is called, so it is non-null even when that run throws.
        /// </summary>
        public DateTime? LastRunTime { get; internal set; }

        /// <summary>
        /// UTC; null until a run completes, and set back to null when Throttle stops the executer.
        /// </summary>
        public DateTime? NextRunTime { get; internal set; }

        /// <summary>
        /// Seconds between the end of one run and the start of the next. Zero stops the executer
        /// before it runs; a negative value lets one run finish and then stops it. Read under the
        /// lock before and after each run, so an override can change it between runs.
        /// </summary>
        protected abstract int Throttle { get; }

        /// <summary>
        /// Seconds from Start to the first run; StartInternal multiplies it by 1000 for the timer.
        /// </summary>
        protected virtual int StartupDelay => this.getRandomStartupTime.Value;

        /// <summary>
        /// If OnStarting throws, StartInternal and Started are skipped. Exceptions other than a
        /// thread abort go to UnhandledException when a handler is attached; with no handler they
        /// propagate to the caller.
        /// </summary>
        public void Start()
        {
            Logger.Debug(string.Format("Starting {0}...", this.Name));
            try
            {
                this.OnStarting(EventArgs.Empty);
                this.StartInternal();
                this.OnStarted(EventArgs.Empty);
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                if (this.UnhandledException == null)
                    throw;
                this.UnhandledException(this, new UnhandledExceptionEventArgs(ex, false));
            }
        }

        /// <summary>
        /// Handles exceptions as Start does, but raises them through OnUnhandledException.
        /// </summary>
        public void Stop()
        {
            Logger.Debug(string.Format("Stopping {0}...", this.Name));
            try
            {
                this.OnStopping(EventArgs.Empty);
                this.StopInternal();
                this.OnStopped(EventArgs.Empty);
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                if (this.UnhandledException == null)
                    throw;
                this.OnUnhandledException(new UnhandledExceptionEventArgs(ex, false));
            }
        }

        public void RunOnce(object args)
        {
            this.RunOnceInternal(args);
        }

        /// <summary>
        /// The status copies the task list, so later task changes don't show in it.
        /// </summary>
        public TimedExecuterStatus GetStatus()
        {
            return new TimedExecuterStatus(this.Name, this.LastRunTime, this.NextRunTime, this.runningTasks.Values);
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Null or empty messages are dropped. Otherwise MessageLogged subscribers see the message,
        /// tagged with LogCategory, before the global Logger does.
        /// </summary>
        public void Log(MessageLevel logLevel, string message)
        {
            if (string.IsNullOrEmpty(message))
                return;
            LogMessageEventArgs args = new LogMessageEventArgs(logLevel, message, this.LogCategory);
            this.OnMessageLogged(args);
            Logger.Log((IMessage)args);
        }

        /// <summary>
        /// Same path as Log, with details carried along.
        /// </summary>
        public void LogWithDetails(MessageLevel logLevel, string message, string details)
        {
            if (string.IsNullOrEmpty(message))
                return;
            LogMessageEventArgs args = new LogMessageEventArgs(logLevel, message, this.LogCategory, details);
            this.OnMessageLogged(args);
            Logger.Log((IMessage)args);
        }

        public void LogWithContext(MessageLevel logLevel, string message, string details, object contextData)
        {
            if (string.IsNullOrEmpty(message))
                return;
            LogMessageEventArgs args = new LogMessageEventArgs(logLevel, message, this.LogCategory, details, contextData);
            this.OnMessageLogged(args);
            Logger.Log((IMessage)args);
        }

        internal virtual void StartInternal()
        {
            lock (this.lockObject)
            {
                this.continueRunning = true;
                // The timer is created without a due time and then armed once. An infinite period
                // means it never repeats by itself.
                this.taskTimer = new Timer(this.ExecuteMethodHost);
                // A StartupDelay of 8 arms the first run 8000 ms after Start.
                this.taskTimer.Change(this.StartupDelay * 1000, Timeout.Infinite);
            }
        }

        internal virtual void StopInternal()
        {
            lock (this.lockObject)
            {
                // Clearing the flag under the lock makes a callback already inside Execute skip
                // rearming the timer when it returns.
                this.continueRunning = false;
                if (this.taskTimer == null)
                    return;
                this.taskTimer.Dispose();
                this.taskTimer = null;
            }
        }

        internal virtual void RunOnceInternal(object arguments)
        {
            // Any non-null argument throws before the lock is taken, even on a stopped executer.
            if (arguments != null)
                throw new InvalidOperationException(string.Format("{0} does not support arguments; use TimedExecuter instead.", "TimedExecuterBase"));
            lock (this.lockObject)
            {
                // A trigger on a stopped executer is ignored silently; one during a run fires
                // when that run ends, so Execute never overlaps itself.
                if (!this.continueRunning || this.taskTimer == null)
                    return;
                if (this.executing)
                {
                    this.runOnceRequested = true;
                    return;
                }
                // Due time 0 runs the callback at once on a pool thread, and the callback then
                // rearms itself from Throttle.
                this.taskTimer.Change(0, Timeout.Infinite);
            }
        }

        protected virtual void OnStarting(EventArgs e)
        {
            this.Starting?.Invoke(this, e);
        }

        protected virtual void OnStarted(EventArgs e)
        {
            this.Started?.Invoke(this, e);
        }

        protected virtual void OnStopping(EventArgs e)
        {
            this.Stopping?.Invoke(this, e);
        }

        protected virtual void OnStopped(EventArgs e)
        {
            this.Stopped?.Invoke(this, e);
        }

        protected virtual void OnUnhandledException(UnhandledExceptionEventArgs e)
        {
            this.UnhandledException?.Invoke(this, e);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;
            // This does not wait for a run in progress, but that run sees continueRunning false
            // afterwards and leaves the timer unarmed.
            this.continueRunning = false;
            this.taskTimer?.Dispose();
        }

        protected virtual void OnMessageLogged(LogMessageEventArgs e)
        {
            if (e == null)
                throw new ArgumentNullException(nameof(e));
            this.MessageLogged?.Invoke(this, e);
        }

        /// <summary>
        /// Adds the task with the current UTC time as its start, or replaces its description while
        /// keeping the first StartTime. Updating id 7 at 10:00 and again at 10:05 leaves StartTime
        /// 10:00 with the newer description. Entries are replaced rather than changed, because
        /// TimedExecuterTask has no setters.
        /// </summary>
        protected void UpdateTaskInfo<TTaskId>(TTaskId taskId, string description) where TTaskId : IEquatable<TTaskId> => this.runningTasks.AddOrUpdate(taskId, i => new TimedExecuterTask(i, DateTime.UtcNow, description), (i, t) => new TimedExecuterTask(t.Id, t.StartTime, description));

        /// <summary>
        /// Removing an id that is not present does nothing.
        /// </summary>
        protected void TaskComplete<TTaskId>(TTaskId taskId) where TTaskId : IEquatable<TTaskId> => this.runningTasks.TryRemove(taskId, out TimedExecuterTask _);

        protected bool IsTaskRunning<TTaskId>(TTaskId taskId) where TTaskId : IEquatable<TTaskId> => this.runningTasks.ContainsKey(taskId);

        /// <summary>
        /// The first lock decides whether this run happens. Execute then runs outside the lock, so
        /// Stop and RunOnce don't wait for it. The second lock decides the next run.
        /// </summary>
        private void ExecuteMethodHost(object state)
        {
            lock (this.lockObject)
            {
                if (!this.continueRunning)
                    return;
                // Zero stops the executer without calling Execute and without rearming, so the
                // timer stays idle.
                if (this.Throttle == 0)
                {
                    this.continueRunning = false;
                    this.NextRunTime = null;
                    return;
                }
                this.executing = true;
            }
            try
            {
                this.LastRunTime = DateTime.UtcNow;
                Logger.Information(string.Format("Executing {0}...", this.GetType().Name));
                this.Execute();
                Logger.Debug(this.GetType().Name + " executed");
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // With a handler attached, the failure is reported and the next run is still
                // scheduled below; without one, it is rethrown from the callback.
                if (this.UnhandledException == null)
                    throw;
                this.UnhandledException(this, new UnhandledExceptionEventArgs(ex, false));
            }
            lock (this.lockObject)
            {
                this.executing = false;
                // Stop or Dispose happened during the run, so the timer is left unarmed.
                if (!this.continueRunning)
                    return;
                // A negative Throttle makes the executer run only once per Start.
                if (this.Throttle < 0)
                {
                    this.continueRunning = false;
                    this.NextRunTime = null;
                }
                else
                {
                    int throttle = this.Throttle;
                    // A Throttle of 30 rearms 30000 ms after this run ends, while a RunOnce that
                    // arrived during the run rearms at 0 instead. The multiplication by 1000L is
                    // done in long, so large Throttle values don't overflow int.
                    this.taskTimer.Change(this.runOnceRequested ? 0L : throttle * 1000L, Timeout.Infinite);
                    this.runOnceRequested = false;
                    this.NextRunTime = DateTime.UtcNow.AddSeconds(throttle);
                }
            }
        }

        /// <summary>
        /// Called from a thread-pool thread, one call at a time per instance.
        /// </summary>
        protected abstract void Execute();
    }
}
