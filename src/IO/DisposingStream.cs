namespace Privobex.IO;

/// <summary>
/// Wraps a stream that belongs to another object, and disposes both the stream and its owner when
/// the wrapper is disposed.
/// </summary>
public sealed class DisposingStream(Stream inner, IDisposable owner) : WrappedStream(inner)
{
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            this.Inner.Dispose();
            owner?.Dispose();
        }
        base.Dispose(disposing);
    }
    public override async ValueTask DisposeAsync()
    {
        await this.Inner.DisposeAsync().ConfigureAwait(false);
        if (owner is IAsyncDisposable asyncOwner)
            await asyncOwner.DisposeAsync().ConfigureAwait(false);
        else
            owner?.Dispose();
        GC.SuppressFinalize(this);
    }
}
