using Privobex.Serialization;

namespace Privobex;

/// <summary>
/// Provides background task status information.
/// </summary>
[SlimDeserializeMethod(nameof(Deserialize))]
public sealed class TaskRunnerSubtaskStatus : ISlimBinarySerializable
{
    /// <summary>
    /// Initializes a new instance of the <see cref="TaskRunnerSubtaskStatus"/> class.
    /// </summary>
    /// <param name="id">The internal identifier of the subtask.</param>
    /// <param name="startTime">The time the subtask started.</param>
    /// <param name="description">A description of the subtask.</param>
    public TaskRunnerSubtaskStatus(string id, DateTimeOffset startTime, string description)
    {
        this.Id = id;
        this.StartTime = startTime;
        this.Description = description;
    }

    /// <summary>
    /// Gets the internal identifier of the subtask.
    /// </summary>
    public string Id { get; }
    /// <summary>
    /// Gets the time the subtask started.
    /// </summary>
    public DateTimeOffset StartTime { get; }
    /// <summary>
    /// Gets a description of the subtask.
    /// </summary>
    public string Description { get; }

    internal void Serialize(BinaryWriter writer)
    {
        // Nulls become empty strings. The order is id, start ticks, description, and must match
        // Deserialize.
        writer.Write(this.Id ?? string.Empty);
        writer.Write(this.StartTime.UtcTicks);
        writer.Write(this.Description ?? string.Empty);
    }

    internal static TaskRunnerSubtaskStatus Deserialize(BinaryReader reader)
    {
        var id = reader.ReadString();
        // The offset is fixed at zero; the instant is kept but the original offset is lost.
        var startTime = new DateTimeOffset(reader.ReadInt64(), TimeSpan.Zero);
        var description = reader.ReadString();

        return new TaskRunnerSubtaskStatus(id, startTime, description);
    }

    private static TaskRunnerSubtaskStatus Deserialize(Stream source)
    {
        // leaveOpen is true so the caller's stream is not closed after reading.
        using var reader = new BinaryReader(source, TalroVel.UTF8Encoding, true);
        return Deserialize(reader);
    }

    void ISlimBinarySerializable.Serialize(Stream destination)
    {
        using var writer = new BinaryWriter(destination, TalroVel.UTF8Encoding, true);
        // Shares the writer-based method with the parent status, so nested and standalone forms
        // are the same bytes.
        this.Serialize(writer);
    }
}
