/*
 * Unchanging record of one subtask: the id a subclass passed to UpdateTaskInfo, the UTC time it
 * was first recorded and its latest description.
 */
using System;
using System.ComponentModel;

namespace Privobex
{
    [Obsolete("Use TaskRunnerSubtask instead.", true)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Serializable]
    public sealed class TimedExecuterTask
    {
        internal TimedExecuterTask(object id, DateTime startTime, string description)
        {
            this.Id = id;
            this.StartTime = startTime;
            this.Description = description;
        }

        public object Id { get; }

        public DateTime StartTime { get; }

        public string Description { get; }
    }
}
