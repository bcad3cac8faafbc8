/*
 * Holds an unchanging copy of one executer's name, its UTC last and next run times, and the tasks
 * it reported as running, built by TimedExecuterBase.GetStatus.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Privobex
{
    [Obsolete("Use TaskRunnerStatus instead.", true)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Serializable]
    public sealed class TimedExecuterStatus
    {
        internal TimedExecuterStatus(
          string executerName,
          DateTime? lastRunTime,
          DateTime? nextRunTime,
          IEnumerable<TimedExecuterTask> runningTasks)
        {
            this.ExecuterName = executerName;
            this.LastRunTime = lastRunTime;
            this.NextRunTime = nextRunTime;
            // Copying into a new list keeps the status fixed after the executer's task set
            // changes.
            this.RunningTasks = new List<TimedExecuterTask>(runningTasks).AsReadOnly();
        }

        public string ExecuterName { get; }

        public DateTime? LastRunTime { get; }

        public DateTime? NextRunTime { get; }

        public ReadOnlyCollection<TimedExecuterTask> RunningTasks { get; }
    }
}
