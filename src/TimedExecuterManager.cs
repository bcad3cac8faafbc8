/*
 * Holds a set of TimedExecuterBase instances keyed by Name and passes Start, Stop, Dispose and
 * GetStatus on to each of them. RunOnce routes a trigger to one executer by name. Because the
 * constructor subscribes to every executer's UnhandledException, failures in an executer's Start,
 * Stop or timed run are re-raised from the manager rather than thrown, and one handler covers them
 * all.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Privobex.Diagnostics;

namespace Privobex
{
    [Obsolete("Use TaskRunnerManager instead.", true)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class TimedExecuterManager : IDisposable
    {
        private Dictionary<string, TimedExecuterBase> executers;

        /// <summary>
        /// A null sequence or any null element throws ArgumentNullException, and two executers with
        /// the same Name make ToDictionary throw ArgumentException.
        /// </summary>
        public TimedExecuterManager(IEnumerable<TimedExecuterBase> executers)
        {
            if (executers == null || executers.Any(e => e == null))
                throw new ArgumentNullException(nameof(executers));
            this.executers = executers.ToDictionary(e => e.Name);
            // The handler re-raises with new event args, and the manager as sender.
            foreach (TimedExecuterBase timedExecuter in this.executers.Values)
                timedExecuter.UnhandledException += (sender, e) => this.OnUnhandledException(new UnhandledExceptionEventArgs(e.ExceptionObject, e.IsTerminating));
        }

        public TimedExecuterManager(params TimedExecuterBase[] executers) : this((IEnumerable<TimedExecuterBase>)executers)
        {
        }

        public event UnhandledExceptionEventHandler UnhandledException;

        /// <summary>
        /// True while any single executer is running, even if the others have stopped.
        /// </summary>
        public bool IsRunning => this.executers.Values.Any(e => e.IsRunning);

        public IEnumerable<TimedExecuterBase> Executers => this.executers.Values;

        /// <summary>
        /// The subscription made in the constructor means a failing Start is reported through
        /// UnhandledException and doesn't end the loop early.
        /// </summary>
        public void Start()
        {
            foreach (TimedExecuterBase timedExecuter in this.executers.Values)
            {
                Logger.Debug(string.Format("Starting the {0} executer...", timedExecuter.Name));
                timedExecuter.Start();
                Logger.Debug(timedExecuter.Name + " executer started.");
            }
        }

        public void Stop()
        {
            foreach (TimedExecuterBase timedExecuter in this.executers.Values)
            {
                Logger.Debug(string.Format("Stopping the {0} executer...", timedExecuter.Name));
                timedExecuter.Stop();
                Logger.Debug(timedExecuter.Name + " executer stopped.");
            }
        }

        /// <summary>
        /// Lookup uses the dictionary's default comparer, so names are case-sensitive. An unknown
        /// name or an executer with AllowTrigger false only logs a warning; non-null arguments make
        /// the base RunOnceInternal throw.
        /// </summary>
        public void RunOnce(string executerName, object triggerArguments)
        {
            if (string.IsNullOrEmpty(executerName))
                throw new ArgumentNullException(nameof(executerName));
            TimedExecuterBase timedExecuterBase = DictionaryExtensions.GetValueOrDefault<string, TimedExecuterBase>((IReadOnlyDictionary<string, TimedExecuterBase>)this.executers, executerName);
            if (timedExecuterBase != null)
            {
                if (timedExecuterBase.AllowTrigger)
                    timedExecuterBase.RunOnce(triggerArguments);
                else
                    Logger.Warning(string.Format("Attempted to trigger {0} executer, but it does not support triggers.", executerName));
            }
            else
                Logger.Warning(string.Format("Attempted to trigger invalid executer {0}.", executerName));
        }

        /// <summary>
        /// Each status is a copy of one executer's state at the moment it was read.
        /// </summary>
        public ReadOnlyCollection<TimedExecuterStatus> GetStatus()
        {
            List<TimedExecuterStatus> timedExecuterStatusList = new List<TimedExecuterStatus>(this.executers.Count);
            foreach (TimedExecuterBase timedExecuter in this.executers.Values)
                timedExecuterStatusList.Add(timedExecuter.GetStatus());
            return timedExecuterStatusList.AsReadOnly();
        }

        /// <summary>
        /// Disposes every executer without calling Stop, so Stopping and Stopped are not raised.
        /// </summary>
        public void Dispose()
        {
            if (this.executers == null)
                return;
            foreach (TimedExecuterBase timedExecuter in this.executers.Values)
                timedExecuter.Dispose();
        }

        private void OnUnhandledException(UnhandledExceptionEventArgs e)
        {
            this.UnhandledException?.Invoke(this, e);
        }
    }
}
