/*
 * Wraps stored procedure calls for derived data-access classes, turning each call into a DbResult
 * that owns the command and its reader, and also the connection when none is kept. Every Execute,
 * Enumerate and Read helper goes through ExecuteInternal or ExecuteInternalAsync. Those get a
 * connection, let the derived class build the command, attach any open transaction and run the
 * reader. Disposing a DbResult reports a DbQueryStatistic to the static callback and releases what
 * the result owns. A context that keeps its connection shares one lazily opened connection across
 * calls, which is what makes the transaction methods usable.
 */
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Privobex.Data;

/// <summary>
/// Derived classes supply connection and command creation; the protected helpers give them typed
/// ways to run stored procedures and read their results.
/// </summary>
public abstract class DatabaseContext : IDisposable, IAsyncDisposable
{
    /// <summary>
    /// PublicationOnly lets several threads run ReadConnectionString at once on first use, keeping
    /// the first value published; an exception is not cached, so a later access tries again.
    /// </summary>
    private static readonly Lazy<string?> getConnectionString = new(ReadConnectionString, LazyThreadSafetyMode.PublicationOnly);
    /// <summary>
    /// Static, so one callback serves every context in the process; CommandExecuted invokes it each
    /// time a DbResult is disposed.
    /// </summary>
    private static Action<DbQueryStatistic>? queryExecuted;

    /// <summary>
    /// At most one open transaction; ExecuteInternal copies it onto every command it builds, and it
    /// is cleared after commit, rollback or disposal.
    /// </summary>
    private DbTransaction? transaction;
    /// <summary>
    /// Null when keepConnection is false. Both the sync and async factories are passed in, so
    /// whichever of Value or ValueAsync is read first creates the connection, and later calls reuse
    /// it.
    /// </summary>
    private readonly LazyDisposableAsync<DbConnection>? connection;

    /// <summary>
    /// When false, each call opens its own connection, which its DbResult disposes, and
    /// transactions are refused.
    /// </summary>
    private readonly bool keepConnection;
    private bool disposed;

    /// <summary>
    /// The parameterless form keeps a persistent connection.
    /// </summary>
    protected DatabaseContext()
        : this(true)
    {
    }
    protected DatabaseContext(bool keepConnection)
    {
        this.keepConnection = keepConnection;
        this.connection = keepConnection ? new LazyDisposableAsync<DbConnection>(this.CreateConnection, this.CreateConnectionAsync) : null;
    }

    public virtual string? UserName => null;
    public virtual bool EnableUserContext => true;
    public int? Timeout { get; set; }

    public void BeginTransaction() => this.BeginTransaction(IsolationLevel.ReadCommitted);
    /// <summary>
    /// Throws if disposed, if a transaction is already open, or if there is no persistent
    /// connection, since a transaction is tied to one connection and a per-call connection is
    /// disposed along with its result. Reading Value here opens the shared connection if no call
    /// has done so yet.
    /// </summary>
    public void BeginTransaction(IsolationLevel isolationLevel)
    {
        ObjectDisposedException.ThrowIf(this.disposed, this);
        if (this.transaction != null)
            throw new InvalidOperationException("A transaction has already begun.");
        if (!this.keepConnection)
            throw new InvalidOperationException("Cannot use a transaction unless this DatabaseContext has a persistent connection.");

        this.transaction = this.connection!.Value.BeginTransaction(isolationLevel);
    }
    public void RollbackTransaction() => this.RollbackOrCommit(false);
    public void CommitTransaction() => this.RollbackOrCommit(true);

    /// <summary>
    /// Same checks as the synchronous form; the shared connection is awaited first, then the
    /// transaction is started on it.
    /// </summary>
    public async Task BeginTransactionAsync(IsolationLevel isolationLevel = IsolationLevel.ReadCommitted, CancellationToken cancellationToken = default)
    {
        ObjectDisposedException.ThrowIf(this.disposed, this);
        if (this.transaction != null)
            throw new InvalidOperationException("A transaction has already begun.");
        if (!this.keepConnection)
            throw new InvalidOperationException("Cannot use a transaction unless this DatabaseContext has a persistent connection.");

        this.transaction = await (await this.connection!.ValueAsync.ConfigureAwait(false)).BeginTransactionAsync(isolationLevel, cancellationToken).ConfigureAwait(false);
    }

    public Task RollbackTransactionAsync(CancellationToken cancellationToken = default) => this.RollbackOrCommitAsync(false, cancellationToken);
    public Task CommitTransactionAsync(CancellationToken cancellationToken = default) => this.RollbackOrCommitAsync(true, cancellationToken);

    /// <summary>
    /// Only a context with a persistent connection releases anything here; for a per-call context
    /// each connection belongs to its DbResult, so nothing is done and disposed stays false.
    /// </summary>
    public void Dispose()
    {
        if (this.keepConnection)
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
    /// <summary>
    /// Once disposed is set, repeat calls return early. The transaction is disposed before the
    /// connection it runs on. A per-call context returns at once, as in Dispose.
    /// </summary>
    public virtual async ValueTask DisposeAsync()
    {
        GC.SuppressFinalize(this);
        if (!this.keepConnection || this.disposed)
            return;
        if (this.transaction is not null)
        {
            await this.transaction.DisposeAsync().ConfigureAwait(false);
            this.transaction = null;
        }
        if (this.connection is not null)
            await this.connection.DisposeAsync().ConfigureAwait(false);
        this.disposed = true;
    }
    /// <summary>
    /// Replaces the process-wide callback; passing null stops statistic reporting.
    /// </summary>
    public static void SetQueryStatisticsCallback(Action<DbQueryStatistic>? queryExecuted) => DatabaseContext.queryExecuted = queryExecuted;

    /// <summary>
    /// The disposed flag makes a second call a no-op, and nothing runs when disposing is false.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing && !this.disposed)
        {
            if (this.transaction != null)
            {
                this.transaction.Dispose();
                this.transaction = null;
            }
            this.connection?.Dispose();
            this.disposed = true;
        }
    }
    protected internal abstract DbConnection CreateConnection();
    protected internal abstract Task<DbConnection> CreateConnectionAsync();
    /// <summary>
    /// Returns the cached application setting; derived classes may override it to supply their own
    /// string.
    /// </summary>
    protected internal virtual string? GetConnectionString() => getConnectionString.Value;
    /// <summary>
    /// Called by both ExecuteInternal paths with the connection already obtained; once the reader
    /// runs, the returned command is owned by its DbResult.
    /// </summary>
    protected internal abstract IGenericDbCommand CreateCommand(string storedProcName, ReadOnlySpan<GenericDbParameter> parameters, DatabaseCommandReturnType returnType, DbConnection connection);

    /// <summary>
    /// The caller owns the result and must dispose it to release the command, to release a per-call
    /// connection, and to report the statistic.
    /// </summary>
    protected IDbDataResult Execute(string storedProcName, GenericDbParameter[] parameters, DatabaseCommandReturnType returnType)
        => this.ExecuteInternal(storedProcName, parameters, returnType);
    /// <summary>
    /// FirstOrDefault stops after the first row, so a procedure that returns no rows yields null.
    /// </summary>
    protected TRow? ExecuteRow<TRow>(string storedProcName, GenericDbParameter[] parameters) where TRow : class
        => this.EnumerateTable<TRow>(storedProcName, parameters).FirstOrDefault();
    /// <summary>
    /// The result is disposed after the single row is read and before the row is returned.
    /// </summary>
    protected async Task<TRow?> ExecuteRowAsync<TRow>(string storedProcName, GenericDbParameter[] parameters) where TRow : class
    {
        var dbResult = await this.ExecuteInternalAsync(storedProcName, parameters, DatabaseCommandReturnType.Table).ConfigureAwait(false);
        await using (dbResult.ConfigureAwait(false))
        {
            return await StrongDataReader.ReadOneAsync<TRow>(dbResult).ConfigureAwait(false);
        }
    }
    /// <summary>
    /// StrongDataReader receives a factory rather than a result, so it decides when the procedure
    /// actually runs.
    /// </summary>
    protected IEnumerable<TRow> EnumerateTable<TRow>(string storedProcName, GenericDbParameter[] parameters) where TRow : class
        => StrongDataReader.Read<TRow>(() => this.ExecuteInternal(storedProcName, parameters, DatabaseCommandReturnType.Table));
    protected Task<IDbDataResult> ExecuteAsync(string storedProcName, GenericDbParameter[] parameters, DatabaseCommandReturnType returnType)
        => this.ExecuteInternalAsync(storedProcName, parameters, returnType);

    /// <summary>
    /// No rows are read. CopyOutputValues writes output values back into the parameters array, so
    /// the value is taken from parameters[outParameterIndex] afterward. For example, with index 2,
    /// a procedure that leaves its third parameter as DBNull yields default(TResult), which is 0
    /// for int.
    /// </summary>
    protected TResult ExecuteScalar<TResult>(string storedProcName, GenericDbParameter[] parameters, int outParameterIndex)
    {
        this.ExecuteNonQuery(storedProcName, parameters);
        return CoerceReturnValue<TResult>(parameters[outParameterIndex].Value);
    }
    protected async Task<TResult> ExecuteScalarAsync<TResult>(string storedProcName, GenericDbParameter[] parameters, int outParameterIndex)
    {
        await this.ExecuteNonQueryAsync(storedProcName, parameters).ConfigureAwait(false);
        return CoerceReturnValue<TResult>(parameters[outParameterIndex].Value);
    }

    protected void ExecuteNonQuery(string storedProcName, GenericDbParameter[] parameters)
    {
        // Output values must be copied before disposal, because disposing the result clears its
        // command; using still disposes the result if the copy throws.
        using var dbResult = this.ExecuteInternal(storedProcName, parameters, DatabaseCommandReturnType.Void);
        dbResult.CopyOutputValues(parameters);
    }
    protected async Task ExecuteNonQueryAsync(string storedProcName, GenericDbParameter[] parameters)
    {
        var dbResult = await this.ExecuteInternalAsync(storedProcName, parameters, DatabaseCommandReturnType.Void).ConfigureAwait(false);
        // Same ordering as ExecuteNonQuery: copy the outputs first, then dispose.
        await using (dbResult.ConfigureAwait(false))
        {
            dbResult.CopyOutputValues(parameters);
        }
    }
    /// <summary>
    /// Every row is read into a list before the result is disposed.
    /// </summary>
    protected async Task<IList<TRow>> ExecuteTableAsync<TRow>(string storedProcName, GenericDbParameter[] parameters) where TRow : class
    {
        var dbResult = await this.ExecuteInternalAsync(storedProcName, parameters, DatabaseCommandReturnType.Table).ConfigureAwait(false);
        await using (dbResult.ConfigureAwait(false))
        {
            return await StrongDataReader.ReadAllAsync<TRow>(dbResult).ConfigureAwait(false);
        }
    }
    /// <summary>
    /// The result stays open while the caller iterates. It is disposed when the loop ends, or when
    /// the caller stops early and disposes the enumerator. A token passed through WithCancellation
    /// reaches the row reads via EnumeratorCancellation.
    /// </summary>
    protected async IAsyncEnumerable<TRow> EnumerateTableAsync<TRow>(string storedProcName, GenericDbParameter[] parameters, [EnumeratorCancellation] CancellationToken cancellationToken = default) where TRow : class
    {
        var dbResult = await this.ExecuteInternalAsync(storedProcName, parameters, DatabaseCommandReturnType.Table).ConfigureAwait(false);
        await using (dbResult.ConfigureAwait(false))
        {
            await foreach (var row in StrongDataReader.EnumerateAllAsync<TRow>(dbResult, cancellationToken).ConfigureAwait(false))
            {
                yield return row;
            }
        }
    }

    /// <summary>
    /// Returns null when no row comes back or the first row's column is NULL; in both cases the
    /// result is disposed here. Otherwise the result is not disposed but passed into the stream
    /// with the column data, so the reader stays open while the caller reads. A row with more than
    /// one column throws InvalidDataException, and the catch disposes the result before rethrowing.
    /// </summary>
    protected Stream? ReadAsStream(string storedProcName, GenericDbParameter[] parameters)
    {
        var dbResult = this.ExecuteInternal(storedProcName, parameters, DatabaseCommandReturnType.Table);
        try
        {
            var reader = dbResult.Reader;
            // Only the first row is examined; any later rows are ignored.
            if (!reader.Read())
            {
                // no data returned, so no file
                dbResult.Dispose();
                return null;
            }

            if (reader.FieldCount != 1)
                throw new InvalidDataException(storedProcName + " must return only a single binary column.");
            if (reader.IsNull(0))
            {
                // Explicit NULL returned, so no file
                dbResult.Dispose();
                return null;
            }

            return new Privobex.IO.DisposingStream(dbResult.Reader.GetStream(0), dbResult);
        }
        catch
        {
            dbResult.Dispose();
            throw;
        }
    }
    /// <summary>
    /// Async counterpart of ReadAsStream, with the same null cases and the same handing of the
    /// result to the stream.
    /// </summary>
    protected async Task<Stream?> ReadAsStreamAsync(string storedProcName, GenericDbParameter[] parameters)
    {
        var dbResult = await this.ExecuteInternalAsync(storedProcName, parameters, DatabaseCommandReturnType.Table).ConfigureAwait(false);
        try
        {
            var reader = dbResult.Reader;
            if (!await reader.ReadAsync().ConfigureAwait(false))
            {
                // No data returned, so no file
                dbResult.Dispose();
                return null;
            }

            if (reader.FieldCount != 1)
                throw new InvalidDataException(storedProcName + " must return only a single binary column.");
            if (await reader.IsNullAsync(0).ConfigureAwait(false))
            {
                // Explicit NULL returned, so no file
                dbResult.Dispose();
                return null;
            }

            return new Privobex.IO.DisposingStream(dbResult.Reader.GetStream(0), dbResult);
        }
        catch
        {
            dbResult.Dispose();
            throw;
        }
    }
    /// <summary>
    /// Meant for a multi-result-set Execute result: it reads the current set into a list, then
    /// moves the reader to the next set, so repeated calls read the sets in order. A set flagged
    /// SkipResultSet still advances the reader but yields an empty array.
    /// </summary>
    protected static IList<TRow> ReadAndAdvance<TRow>(IDbDataResult r) where TRow : class
    {
        var results = r.Reader.SkipResultSet
            ? Array.Empty<TRow>()
            : (IList<TRow>)StrongDataReader.Read<TRow>(r).ToList();
        r.Reader.NextResult();
        return results;
    }
    protected static async Task<IList<TRow>> ReadAndAdvanceAsync<TRow>(IDbDataResult r) where TRow : class
    {
        var results = r.Reader.SkipResultSet ? Array.Empty<TRow>() : await StrongDataReader.ReadAllAsync<TRow>(r).ConfigureAwait(false);
        await r.Reader.NextResultAsync().ConfigureAwait(false);
        return results;
    }

    /// <summary>
    /// Null and DBNull become default(TResult), for example null for a string. YNIndicator parses
    /// the value's string form, and YNIndicator? uses TryParse. Any other type is a plain unboxing
    /// cast, so a boxed long read as int throws InvalidCastException.
    /// </summary>
    protected static TResult CoerceReturnValue<TResult>(object value)
    {
        if (value == null || Convert.IsDBNull(value))
            // return default value for type, such as 0 or null
            return default!;

        if (typeof(TResult) == typeof(YNIndicator))
            return (TResult)(object)YNIndicator.Parse(value.ToString());

        if (typeof(TResult) == typeof(YNIndicator?))
            return (TResult)(object?)YNIndicator.TryParse(value?.ToString())!;

        return (TResult)value;
    }

    /// <summary>
    /// Owns a command and its reader from execution until disposal. The stopwatch is started in
    /// ExecuteInternal before the connection is obtained, so the reported elapsed time covers
    /// connecting, executing and all reading up to disposal.
    /// </summary>
    internal sealed class DbResult : IDbDataResult
    {
        private IGenericDbCommand? command;
        private DatabaseContext? context;
        private bool disposed;

        private readonly DateTimeOffset startTime;
        private readonly Stopwatch stopwatch;

        private int rowCount;
        private Exception? error;

        /// <summary>
        /// ExecuteReader runs inside the constructor, so a failure throws before any result exists,
        /// and ExecuteInternal's catch then releases the command.
        /// </summary>
        public DbResult(IGenericDbCommand command, DatabaseContext context, DateTimeOffset startTime, Stopwatch stopwatch)
        {
            this.command = command;
            this.context = context;
            this.startTime = startTime;
            this.stopwatch = stopwatch;
            this.Reader = command.ExecuteReader();
        }
        /// <summary>
        /// Used by CreateAsync, which awaits the reader first because a constructor cannot await.
        /// </summary>
        private DbResult(IGenericDbCommand command, DatabaseContext context, IGenericDbReader reader, DateTimeOffset startTime, Stopwatch stopwatch)
        {
            this.command = command;
            this.context = context;
            this.Reader = reader!;
            this.startTime = startTime;
            this.stopwatch = stopwatch;
        }

        public IGenericDbReader Reader { get; }
        public static async Task<DbResult> CreateAsync(IGenericDbCommand command, DatabaseContext context, DateTimeOffset startTime, Stopwatch stopwatch)
            => new(command, context, await command.ExecuteReaderAsync().ConfigureAwait(false), startTime, stopwatch);

        /// <summary>
        /// Valid only before disposal, since disposal clears command.
        /// </summary>
        public void CopyOutputValues(ReadOnlySpan<GenericDbParameter> args) => this.command!.CopyOutputValues(args);

        #region IDisposable Members

        /// <summary>
        /// The disposed flag ensures the statistic is reported only once. The connection is read
        /// from the command before the command is disposed, and a shared connection is left open.
        /// rowCount and error are reported as 0 and null unless SetRowCount, IncrementRowCount or
        /// SetError were called.
        /// </summary>
        public void Dispose()
        {
            if (this.disposed)
                return;

            this.stopwatch.Stop();
            DatabaseContext.CommandExecuted(new DbQueryStatistic(this.command!.Name, this.startTime, this.stopwatch.Elapsed, this.rowCount, this.error));

            var connection = this.command!.Connection;

            this.command.Cancel();
            this.Reader.Dispose();
            this.command.Dispose();
            if (!this.context!.keepConnection)
                connection!.Dispose();

            this.command = null;
            this.context = null;
            this.disposed = true;
        }
        /// <summary>
        /// Async mirror of Dispose, in the same order.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            if (this.disposed)
                return;

            this.stopwatch.Stop();
            DatabaseContext.CommandExecuted(new DbQueryStatistic(this.command!.Name, this.startTime, this.stopwatch.Elapsed, this.rowCount, this.error));

            var connection = this.command!.Connection;

            this.command.Cancel();
            await this.Reader.DisposeAsync().ConfigureAwait(false);
            await this.command.DisposeAsync().ConfigureAwait(false);
            if (!this.context!.keepConnection)
                await connection!.DisposeAsync().ConfigureAwait(false);

            this.command = null;
            this.context = null;
            this.disposed = true;
        }
        #endregion

        /// <summary>
        /// These values are only used in the statistic sent when the result is disposed.
        /// </summary>
        public void SetRowCount(int rowCount) => this.rowCount = rowCount;
        public void IncrementRowCount() => this.rowCount++;
        public void SetError(Exception error) => this.error = error;
    }

    /// <summary>
    /// Validates the arguments, then gets a connection, builds the command and runs the reader,
    /// returning a DbResult that owns them.
    /// </summary>
    internal virtual DbResult ExecuteInternal(string storedProcName, GenericDbParameter[] parameters, DatabaseCommandReturnType returnType)
    {
        ObjectDisposedException.ThrowIf(this.disposed, this);
        ArgumentException.ThrowIfNullOrEmpty(storedProcName);
        ArgumentNullException.ThrowIfNull(parameters);

        // Timing starts before the connection is obtained.
        var stopwatch = Stopwatch.StartNew();
        var startTime = DateTimeOffset.Now;

        DbConnection? connection = null;
        IGenericDbCommand? command = null;
        try
        {
            // Either reuses the shared connection, opening it on first use, or creates a fresh one
            // for this call alone.
            connection = this.keepConnection ? this.connection!.Value : this.CreateConnection();
            command = this.CreateCommand(storedProcName, parameters, returnType, connection);
            // Null when no transaction has begun.
            command.Transaction = this.transaction;

            // On success, the command and any per-call connection belong to the returned result.
            return new DbResult(command, this, startTime, stopwatch);
        }
        catch
        {
            // Cleanup failures are swallowed so that the original exception is the one rethrown.
            // The shared connection is not disposed here, because later calls and any open
            // transaction depend on it.
            try
            {
                command?.Dispose();
            }
            catch
            {
            }
            try
            {
                if (!this.keepConnection)
                    connection?.Dispose();
            }
            catch
            {
            }

            throw;
        }
    }
    /// <summary>
    /// Async counterpart of ExecuteInternal, with the same ownership and cleanup rules.
    /// </summary>
    internal virtual async Task<IDbDataResult> ExecuteInternalAsync(string storedProcName, GenericDbParameter[] parameters, DatabaseCommandReturnType returnType)
    {
        ObjectDisposedException.ThrowIf(this.disposed, this);
        ArgumentException.ThrowIfNullOrEmpty(storedProcName);
        ArgumentNullException.ThrowIfNull(parameters);

        var stopwatch = Stopwatch.StartNew();
        var startTime = DateTimeOffset.Now;

        DbConnection? connection = null;
        IGenericDbCommand? command = null;
        try
        {
            // Awaits the shared connection, or creates a per-call one asynchronously.
            connection = this.keepConnection ? await this.connection!.ValueAsync.ConfigureAwait(false) : await this.CreateConnectionAsync().ConfigureAwait(false);
            command = this.CreateCommand(storedProcName, parameters, returnType, connection);
            command.Transaction = this.transaction;

            return await DbResult.CreateAsync(command, this, startTime, stopwatch).ConfigureAwait(false);
        }
        catch
        {
            try
            {
                command?.Dispose();
            }
            catch
            {
            }
            try
            {
                if (!this.keepConnection)
                    connection?.Dispose();
            }
            catch
            {
            }

            throw;
        }
    }

    /// <summary>
    /// Reads the static field once; does nothing when no callback is set.
    /// </summary>
    internal static void CommandExecuted(DbQueryStatistic queryStatistic) => queryExecuted?.Invoke(queryStatistic);
    /// <summary>
    /// AppSettings.Get returns null when the key is absent.
    /// </summary>
    private static string? ReadConnectionString()
    {
        return System.Configuration.ConfigurationManager.AppSettings.Get("TalroVel.DbConnectionString");
    }
    /// <summary>
    /// Commits or rolls back, then disposes and clears the transaction so that a new one may begin.
    /// If Commit or Rollback throws, the field is left set.
    /// </summary>
    private void RollbackOrCommit(bool commit)
    {
        ObjectDisposedException.ThrowIf(this.disposed, this);
        if (this.transaction == null)
            throw new InvalidOperationException("A transaction has not begun.");

        if (this.transaction != null)
        {
            if (commit)
                this.transaction.Commit();
            else
                this.transaction.Rollback();

            this.transaction.Dispose();
            this.transaction = null;
        }
    }
    /// <summary>
    /// The token is passed only to the commit or rollback call, not to disposal.
    /// </summary>
    private async Task RollbackOrCommitAsync(bool commit, CancellationToken cancellationToken)
    {
        ObjectDisposedException.ThrowIf(this.disposed, this);
        if (this.transaction == null)
            throw new InvalidOperationException("A transaction has not begun.");

        if (this.transaction != null)
        {
            if (commit)
                await this.transaction.CommitAsync(cancellationToken).ConfigureAwait(false);
            else
                await this.transaction.RollbackAsync(cancellationToken).ConfigureAwait(false);

            await this.transaction.DisposeAsync().ConfigureAwait(false);
            this.transaction = null;
        }
    }
}
