namespace Privobex.IO;

/// <summary>
/// A <see cref="MemoryStream"/> whose buffer grows by half its size instead of doubling, so large
/// buffers waste less memory.
/// </summary>
public sealed class SlimmerMemoryStream(int capacity) : MemoryStream(capacity)
{
    public override void Write(byte[] buffer, int offset, int count) => this.Write(buffer.AsSpan(offset, count));
    public override void Write(ReadOnlySpan<byte> buffer)
    {
        long needed = this.Position + buffer.Length;
        if (needed > this.Capacity)
            this.Capacity = (int)Math.Min(Array.MaxLength, Math.Max(needed, Math.Max(256, this.Capacity + this.Capacity / 2L)));
        base.Write(buffer);
    }
    public override void WriteByte(byte value) => this.Write([value]);
    public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
    {
        this.Write(buffer.AsSpan(offset, count));
        return Task.CompletedTask;
    }
    public override ValueTask WriteAsync(ReadOnlyMemory<byte> buffer, CancellationToken cancellationToken = default)
    {
        this.Write(buffer.Span);
        return ValueTask.CompletedTask;
    }
}
