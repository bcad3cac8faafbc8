namespace Privobex.IO;

/// <summary>
/// A read/write buffer that starts in memory and moves to a temporary file, deleted on dispose,
/// once it grows past a threshold.
/// </summary>
public sealed class TemporaryStream : Stream
{
    private readonly int threshold;
    private Stream current;

    public TemporaryStream()
        : this(new MemoryStream(), 81920)
    {
    }
    /// <param name="inner">The seekable in-memory stream used until the threshold is passed.</param>
    /// <param name="threshold">Size in bytes past which the data moves to a temporary file.</param>
    public TemporaryStream(Stream inner, int threshold)
    {
        this.current = inner ?? throw new ArgumentNullException(nameof(inner));
        this.threshold = threshold;
    }

    /// <summary>
    /// Gets a value indicating whether the data has moved to a temporary file.
    /// </summary>
    public bool IsFileBacked => this.current is FileStream;

    public override bool CanRead => true;
    public override bool CanSeek => true;
    public override bool CanWrite => true;
    public override long Length => this.current.Length;
    public override long Position
    {
        get => this.current.Position;
        set => this.current.Position = value;
    }

    public override void Flush() => this.current.Flush();
    public override int Read(byte[] buffer, int offset, int count) => this.current.Read(buffer, offset, count);
    public override int Read(Span<byte> buffer) => this.current.Read(buffer);
    public override long Seek(long offset, SeekOrigin origin) => this.current.Seek(offset, origin);
    public override void SetLength(long value)
    {
        this.MoveToFileIfNeeded(value);
        this.current.SetLength(value);
    }
    public override void Write(byte[] buffer, int offset, int count) => this.Write(buffer.AsSpan(offset, count));
    public override void Write(ReadOnlySpan<byte> buffer)
    {
        this.MoveToFileIfNeeded(this.current.Position + buffer.Length);
        this.current.Write(buffer);
    }
    public override void WriteByte(byte value) => this.Write([value]);

    protected override void Dispose(bool disposing)
    {
        if (disposing)
            this.current.Dispose();
        base.Dispose(disposing);
    }

    private void MoveToFileIfNeeded(long size)
    {
        if (size <= this.threshold || this.IsFileBacked)
            return;

        var file = new FileStream(Path.GetTempFileName(), FileMode.Create, FileAccess.ReadWrite, FileShare.None, 4096, FileOptions.DeleteOnClose);
        var position = this.current.Position;
        this.current.Position = 0;
        this.current.CopyTo(file);
        file.Position = position;
        this.current.Dispose();
        this.current = file;
    }
}
