/*
 * Holds one subtask's id, editable description, cancellation token and log template, records its
 * start time at construction, and passes each message it logs to Logger together with that
 * template.
 */
using System.Threading;
using Privobex.Diagnostics;

namespace Privobex;

public sealed class TaskRunnerSubtask<TTaskId> : ILogSink, ITaskRunnerSubtask where TTaskId : IEquatable<TTaskId>
{
    public DateTimeOffset StartTime { get; } = DateTimeOffset.Now;
    internal TaskRunnerSubtask(TTaskId id, string description, IMessage logTemplate, CancellationToken cancellationToken)
    {
        this.Id = id;
        this.Description = description;
        this.LogTemplate = logTemplate;
        this.CancellationToken = cancellationToken;
    }
    public TTaskId Id { get; }
    public string Description { get; set; }
    public IMessage LogTemplate { get; }
    public CancellationToken CancellationToken { get; }
    /// <summary>
    /// Gives the generic id as text, or an empty string if ToString returns null.
    /// </summary>
    string ITaskRunnerSubtask.Id => this.Id.ToString() ?? string.Empty;

    public void Log(IMessage message) => Logger.Log(message, this.LogTemplate);
}
