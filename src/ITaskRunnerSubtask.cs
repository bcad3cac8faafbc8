namespace Privobex;

/// <summary>
/// A subtask that a <see cref="TaskRunner"/> reports while it runs.
/// </summary>
public interface ITaskRunnerSubtask
{
    string Id { get; }
    DateTimeOffset StartTime { get; }
    string Description { get; }
}
