namespace Privobex.IO;

/// <summary>
/// Wraps a stream so that disposing the wrapper leaves the inner stream open.
/// </summary>
public sealed class UndisposableStream(Stream inner) : WrappedStream(inner)
{
    protected override void Dispose(bool disposing)
    {
        // The inner stream is only flushed; its owner disposes it.
        if (disposing && this.Inner.CanWrite)
            this.Inner.Flush();
    }
    public override ValueTask DisposeAsync()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
        return ValueTask.CompletedTask;
    }
}
