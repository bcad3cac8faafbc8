using System.Collections.Immutable;
using Privobex.Serialization;

namespace Privobex;

/// <summary>
/// Provides status information on a task runner.
/// </summary>
[SlimDeserializeMethod(nameof(Deserialize))]
public sealed class TaskRunnerStatus : ISlimBinarySerializable
{
    /// <summary>
    /// Initializes a new instance of the <see cref="TaskRunnerStatus"/> class.
    /// </summary>
    /// <param name="name">The name of the task runner.</param>
    /// <param name="lastRun">The time the task run was last run.</param>
    /// <param name="nextRun">The estimated time the task runner will run again.</param>
    /// <param name="subtasks">An array of subtasks.</param>
    public TaskRunnerStatus(string name, DateTimeOffset? lastRun, DateTimeOffset? nextRun, IEnumerable<TaskRunnerSubtaskStatus> subtasks)
        : this(name, lastRun, nextRun, [.. subtasks])
    {
    }

    private TaskRunnerStatus(string name, DateTimeOffset? lastRun, DateTimeOffset? nextRun, ImmutableArray<TaskRunnerSubtaskStatus> subtasks)
    {
        this.TaskRunnerName = name;
        this.LastRunTime = lastRun;
        this.NextRunTime = nextRun;
        this.Subtasks = subtasks;
    }


    /// <summary>
    ///  Gets the name of the task runner.
    /// </summary>
    public string TaskRunnerName { get; }
    /// <summary>
    /// Gets the time the task run was last run.
    /// </summary>
    public DateTimeOffset? LastRunTime { get; }
    /// <summary>
    /// Gets the estimated time the task runner will run again.
    /// </summary>
    public DateTimeOffset? NextRunTime { get; }
    /// <summary>
    /// Gets any currently active subtasks.
    /// </summary>
    public ImmutableArray<TaskRunnerSubtaskStatus> Subtasks { get; }


    private static TaskRunnerStatus Deserialize(Stream source)
    {
        // leaveOpen is true so the caller's stream stays open and several objects can be read from
        // it in sequence.
        using var reader = new BinaryReader(source, TalroVel.UTF8Encoding, true);

        // The field order is name, last run, next run, subtasks and must match Serialize exactly.
        var name = reader.ReadString();

        DateTimeOffset? lastRun = null;
        // Each optional time is a presence flag followed by UTC ticks only when the flag is true.
        if (reader.ReadBoolean())
            lastRun = new DateTimeOffset(reader.ReadInt64(), TimeSpan.Zero);

        DateTimeOffset? nextRun = null;
        if (reader.ReadBoolean())
            nextRun = new DateTimeOffset(reader.ReadInt64(), TimeSpan.Zero);

        // The length is read by the formatter's helper and must pair with WriteLength.
        var count = SlimBinaryFormatter.ReadLength(reader);
        var subtasks = new TaskRunnerSubtaskStatus[count];
        for (var i = 0; i < subtasks.Length; i++)
        {
            subtasks[i] = TaskRunnerSubtaskStatus.Deserialize(reader);
        }

        return new TaskRunnerStatus(name, lastRun, nextRun, subtasks);
    }

    void ISlimBinarySerializable.Serialize(Stream destination)
    {
        // leaveOpen is true so the destination stream stays usable after writing.
        using var writer = new BinaryWriter(destination, TalroVel.UTF8Encoding, true);
        // A null name is written as empty, so it reads back as an empty string, never null.
        writer.Write(this.TaskRunnerName ?? string.Empty);

        writer.Write(this.LastRunTime.HasValue);
        if (this.LastRunTime.HasValue)
            writer.Write(this.LastRunTime.Value.UtcTicks);

        writer.Write(this.NextRunTime.HasValue);
        if (this.NextRunTime.HasValue)
            writer.Write(this.NextRunTime.Value.UtcTicks);

        // The count goes first so the reader can size its array before reading the subtasks.
        SlimBinaryFormatter.WriteLength(writer, this.Subtasks.Length);

        foreach (var subtask in this.Subtasks)
        {
            subtask.Serialize(writer);
        }
    }
}
