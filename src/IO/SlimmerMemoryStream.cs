namespace Privobex.IO;

/// <summary>
/// A <see cref="MemoryStream"/> whose buffer grows by half its size instead of doubling, so large
/// buffers waste less memory.
/// </summary>
public sealed class SlimmerMemoryStream(int capacity) : MemoryStream(capacity)
{
    public override void Write(byte[] buffer, int offset, int count)
    {
        this.Grow(count);
        base.Write(buffer, offset, count);
    }
    public override void Write(ReadOnlySpan<byte> buffer)
    {
        this.Grow(buffer.Length);
        base.Write(buffer);
    }
    public override void WriteByte(byte value)
    {
        this.Grow(1);
        base.WriteByte(value);
    }

    private void Grow(int count)
    {
        long needed = this.Position + count;
        if (needed > this.Capacity)
            this.Capacity = (int)Math.Min(Array.MaxLength, Math.Max(needed, Math.Max(256, this.Capacity + this.Capacity / 2L)));
    }
}
