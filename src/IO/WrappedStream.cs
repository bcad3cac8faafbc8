/*
 * Forwards every Stream member, including the async ones, to one inner stream that is fixed at
 * construction. Derived streams override only the calls they change. Dispose is not overridden,
 * and Stream's own Dispose(bool) does nothing, so disposing a wrapper does not close the inner
 * stream unless a derived class does so. Members left to Stream's defaults, such as ReadByte and
 * WriteByte, call back into these Read and Write overrides.
 */
namespace Privobex.IO;

/// <summary>
/// Passes every call on to an inner stream; the streams built on it change only what they need.
/// </summary>
public abstract class WrappedStream(Stream inner) : Stream
{
    /// <summary>
    /// A null inner stream fails here at construction rather than at the first forwarded call.
    /// </summary>
    protected Stream Inner { get; } = inner ?? throw new ArgumentNullException(nameof(inner));

    public override bool CanRead => this.Inner.CanRead;
    public override bool CanSeek => this.Inner.CanSeek;
    public override bool CanWrite => this.Inner.CanWrite;
    public override long Length => this.Inner.Length;
    public override long Position
    {
        get => this.Inner.Position;
        set => this.Inner.Position = value;
    }

    public override void Flush() => this.Inner.Flush();
    /// <summary>
    /// The async members are forwarded too, so the inner stream's own async code runs instead of
    /// Stream's fallbacks.
    /// </summary>
    public override Task FlushAsync(CancellationToken cancellationToken) => this.Inner.FlushAsync(cancellationToken);
    public override int Read(byte[] buffer, int offset, int count) => this.Inner.Read(buffer, offset, count);
    public override int Read(Span<byte> buffer) => this.Inner.Read(buffer);
    public override ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default) => this.Inner.ReadAsync(buffer, cancellationToken);
    public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) => this.Inner.ReadAsync(buffer, offset, count, cancellationToken);
    public override long Seek(long offset, SeekOrigin origin) => this.Inner.Seek(offset, origin);
    public override void SetLength(long value) => this.Inner.SetLength(value);
    public override void Write(byte[] buffer, int offset, int count) => this.Inner.Write(buffer, offset, count);
    public override void Write(ReadOnlySpan<byte> buffer) => this.Inner.Write(buffer);
    public override ValueTask WriteAsync(ReadOnlyMemory<byte> buffer, CancellationToken cancellationToken = default) => this.Inner.WriteAsync(buffer, cancellationToken);
    public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) => this.Inner.WriteAsync(buffer, offset, count, cancellationToken);
}
