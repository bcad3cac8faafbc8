namespace Privobex.Data;

/// <summary>
/// Creates a disposable value on first use, through either a synchronous or an asynchronous
/// factory, and disposes it only if it was created.
/// </summary>
public sealed class LazyDisposableAsync<T> : IDisposable, IAsyncDisposable where T : class, IDisposable
{
    private readonly Func<T> create;
    private readonly Func<Task<T>> createAsync;
    private readonly SemaphoreSlim gate = new(1, 1);
    private T? value;

    public LazyDisposableAsync(Func<T> create, Func<Task<T>> createAsync)
    {
        this.create = create ?? throw new ArgumentNullException(nameof(create));
        this.createAsync = createAsync ?? throw new ArgumentNullException(nameof(createAsync));
    }

    public bool IsValueCreated => this.value is not null;

    public T Value
    {
        get
        {
            if (this.value is { } v)
                return v;
            this.gate.Wait();
            try
            {
                return this.value ??= this.create();
            }
            finally
            {
                this.gate.Release();
            }
        }
    }

    public Task<T> ValueAsync => this.value is { } v ? Task.FromResult(v) : this.CreateValueAsync();

    public void Dispose()
    {
        Interlocked.Exchange(ref this.value, null)?.Dispose();
    }
    public async ValueTask DisposeAsync()
    {
        var v = Interlocked.Exchange(ref this.value, null);
        if (v is IAsyncDisposable asyncDisposable)
            await asyncDisposable.DisposeAsync().ConfigureAwait(false);
        else
            v?.Dispose();
    }

    private async Task<T> CreateValueAsync()
    {
        await this.gate.WaitAsync().ConfigureAwait(false);
        try
        {
            return this.value ??= await this.createAsync().ConfigureAwait(false);
        }
        finally
        {
            this.gate.Release();
        }
    }
}
