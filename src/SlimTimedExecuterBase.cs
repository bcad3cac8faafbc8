/*
 * Runs the subclass's Execute repeatedly on a thread-pool timer, waiting Throttle seconds between
 * the end of one run and the start of the next. Start creates a one-shot timer that is due at
 * once. Each callback runs Execute and then rearms that timer, so one timer's runs do not overlap.
 * Stop and Dispose clear the shared continueRunning flag and dispose the timer under lockObject,
 * and the callback takes the same lock before rearming. Exceptions go to UnhandledException
 * subscribers when there are any and otherwise propagate.
 */
using System;
using System.Threading;

namespace Privobex
{
    public abstract class SlimTimedExecuterBase : IDisposable
    {
        private readonly object lockObject = new object();
        /// <summary>
        /// Null while stopped, which IsRunning reports; the callback rearms whichever timer this
        /// currently holds.
        /// </summary>
        private Timer taskTimer = null;
        /// <summary>
        /// Checked by the callback before running and before rearming; Stop, Dispose and a zero or
        /// negative Throttle clear it.
        /// </summary>
        private bool continueRunning = true;

        public event EventHandler Starting;
        public event EventHandler Started;
        public event EventHandler Stopping;
        public event EventHandler Stopped;
        public event UnhandledExceptionEventHandler UnhandledException;

        protected SlimTimedExecuterBase()
        {
        }

        public bool IsRunning
        {
            get 
            {
                return (this.taskTimer != null); 
            }
        }
        /// <summary>
        /// Seconds between runs. Zero stops before executing and a negative value stops after one
        /// run; for example 5 rearms the timer for 5000 ms.
        /// </summary>
        protected abstract int Throttle { get;}

        public void Start()
        {
            Diagnostics.Logger.Debug("Starting {0}...", this.GetType().Name);

            try
            {
                this.OnStarting(EventArgs.Empty);

                lock (this.lockObject)
                {
                    this.continueRunning = true;
                    this.taskTimer = new Timer(this.ExecuteMethodHost);
                    // A period of Timeout.Infinite makes the timer one-shot, and a due time of 0
                    // fires the first run at once on a pool thread.
                    this.taskTimer.Change(0, Timeout.Infinite);
                }

                this.OnStarted(EventArgs.Empty);
            }
            catch (ThreadAbortException)
            {
                // Thread aborts are rethrown as they are instead of being routed to
                // UnhandledException.
                throw;
            }
            catch (Exception ex)
            {
                // The event is raised directly here, without going through the virtual
                // OnUnhandledException that Stop uses.
                if (this.UnhandledException != null)
                    this.UnhandledException(this, new UnhandledExceptionEventArgs(ex, false));
                else
                    throw;
            }
        }
        public void Stop()
        {
            this.Stop(true);
        }
        public void Stop(bool interrupt)
        {
            Diagnostics.Logger.Debug("Stopping {0}...", this.GetType().Name);

            try
            {
                this.OnStopping(EventArgs.Empty);

                lock (this.lockObject)
                {
                    // Cleared before disposal so that a callback already running sees it under the
                    // lock and does not rearm a disposed timer.
                    this.continueRunning = false;
                    if (this.taskTimer != null)
                    {
                        this.taskTimer.Dispose();
                        this.taskTimer = null;
                    }
                }

                this.OnStopped(EventArgs.Empty);
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                if (this.UnhandledException != null)
                    this.OnUnhandledException(new UnhandledExceptionEventArgs(ex, false));
                else
                    throw;
            }
        }
        protected abstract void Execute();
        public void Dispose()
        {
            this.Dispose(true);
        }

        protected virtual void OnStarting(EventArgs e)
        {
            if (this.Starting != null)
                this.Starting(this, e);
        }
        protected virtual void OnStarted(EventArgs e)
        {
            if (this.Started != null)
                this.Started(this, e);
        }
        protected virtual void OnStopping(EventArgs e)
        {
            if (this.Stopping != null)
                this.Stopping(this, e);
        }
        protected virtual void OnStopped(EventArgs e)
        {
            if (this.Stopped != null)
                this.Stopped(this, e);
        }
        protected virtual void OnUnhandledException(UnhandledExceptionEventArgs e)
        {
            if (this.UnhandledException != null)
                this.UnhandledException(this, e);
        }
        /// <summary>
        /// Unlike Stop, this raises no events and leaves taskTimer set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (this.lockObject)
                {
                    this.continueRunning = false;
                    var timer = this.taskTimer;
                    if (timer != null)
                        timer.Dispose();
                }
            }
        }

        private void ExecuteMethodHost(object state)
        {
            // Read without the lock; a stale true is caught by the locked check before rearming.
            if (!this.continueRunning)
                // allow the timer to die
                return;

            // A Throttle of 0 ends the cycle without running Execute at all.
            if (this.Throttle == 0)
            {
                this.continueRunning = false;
                return;
            }

            try
            {
                Diagnostics.Logger.Information("Executing {0}...", this.GetType().Name);
                this.Execute();
                Diagnostics.Logger.Debug("{0} Executed.", this.GetType().Name);
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // With no handler the exception leaves the callback and the timer is not rearmed.
                if (this.UnhandledException != null)
                    this.UnhandledException(this, new UnhandledExceptionEventArgs(ex, false));
                else
                    throw;
            }

            // Checked again under the lock because Stop may have run during Execute and disposed
            // the timer, and must not do so between the check and the rearm.
            lock (this.lockObject)
            {
                if (this.continueRunning)
                {
                    if (this.Throttle < 0)
                    {
                        // -1 means execute once and quit
                        this.continueRunning = false;
                        return;
                    }

                    // Multiplied as a long so converting to milliseconds cannot overflow int; a
                    // Throttle of 3000000 gives 3,000,000,000 ms.
                    this.taskTimer.Change(this.Throttle * 1000L, Timeout.Infinite);
                }
            }
        }
    }
}
