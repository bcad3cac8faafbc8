namespace Privobex.IO;

/// <summary>
/// A forward-only stream of known length that counts its own position, so its length can be
/// reported although it cannot seek.
/// </summary>
public sealed class PositionStream(Stream inner, long length) : WrappedStream(inner)
{
    private long position;

    public override bool CanSeek => false;
    public override long Length => length;
    public override long Position
    {
        get => this.position;
        set => throw new NotSupportedException();
    }

    public override int Read(byte[] buffer, int offset, int count) => this.Read(buffer.AsSpan(offset, count));
    public override int Read(Span<byte> buffer) => this.Advance(this.Inner.Read(buffer));
    public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) => this.ReadAsync(buffer.AsMemory(offset, count), cancellationToken).AsTask();
    public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default) => this.Advance(await this.Inner.ReadAsync(buffer, cancellationToken).ConfigureAwait(false));
    public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

    private int Advance(int read)
    {
        this.position += read;
        return read;
    }
}
