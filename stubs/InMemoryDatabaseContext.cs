// Stand-in: SQL Server cannot be had on this machine. This is a plain in-memory DatabaseContext
// whose stored procedures are delegates over the DataTables of a DataSet, so that DatabaseContext's
// own code (commands, typed rows, output parameters, statistics, transactions, streams) runs for
// real. Transactions use DataTable.AcceptChanges/RejectChanges.
using System.Data;
using System.Data.Common;
using Privobex.Data;

namespace Privobex.Stubs;

/// <summary>
/// A stored procedure: reads and changes <paramref name="data"/>, reads and sets
/// <paramref name="parameters"/> by name (output values included), and returns its result sets.
/// </summary>
public delegate IEnumerable<DataTable> InMemoryProcedure(DataSet data, IDictionary<string, object?> parameters);

/// <summary>
/// ChangeDatabase always throws here, while SqlConnection switches an open connection to the named
/// database.
/// </summary>
public class InMemoryDatabaseContext(InMemoryDatabase database, bool keepConnection = true) : DatabaseContext(keepConnection)
{
    public InMemoryDatabase Database { get; } = database;

    protected override DbConnection CreateConnection()
    {
        var connection = new InMemoryConnection(this.Database);
        connection.Open();
        return connection;
    }
    protected override Task<DbConnection> CreateConnectionAsync() => Task.FromResult(this.CreateConnection());

    protected override IGenericDbCommand CreateCommand(string storedProcName, ReadOnlySpan<GenericDbParameter> parameters, DatabaseCommandReturnType returnType, DbConnection connection)
        => new InMemoryCommand(this.Database, storedProcName, [.. parameters], (InMemoryConnection)connection);
}

/// <summary>
/// The data and the stored procedures that work on it.
/// </summary>
public sealed class InMemoryDatabase
{
    private readonly Dictionary<string, InMemoryProcedure> procedures = new(StringComparer.OrdinalIgnoreCase);

    public DataSet Data { get; } = new();
    public int OpenConnections { get; internal set; }

    public void AddProcedure(string name, InMemoryProcedure procedure) => this.procedures[name] = procedure;

    internal IEnumerable<DataTable> Run(string name, IDictionary<string, object?> parameters)
    {
        if (!this.procedures.TryGetValue(name, out var procedure))
            throw new InvalidOperationException($"Could not find stored procedure '{name}'.");
        lock (this.Data)
            return [.. procedure(this.Data, parameters)];
    }
}

internal sealed class InMemoryCommand(InMemoryDatabase database, string name, GenericDbParameter[] parameters, InMemoryConnection connection) : IGenericDbCommand
{
    private readonly Dictionary<string, object?> values = parameters.ToDictionary(p => p.Name, p => p.Value, StringComparer.OrdinalIgnoreCase);

    public DbConnection? Connection { get; set; } = connection;
    public DbTransaction? Transaction { get; set; }
    public string Name => name;

    /// <summary>
    /// Cancel does nothing in this stub, while SqlCommand.Cancel tries to stop a command that is
    /// running.
    /// </summary>
    public void Cancel()
    {
    }
    public void CopyOutputValues(ReadOnlySpan<GenericDbParameter> args)
    {
        foreach (var arg in args)
        {
            if (arg.Direction is ParameterDirection.Output or ParameterDirection.InputOutput)
                arg.Value = this.values.GetValueOrDefault(arg.Name) ?? DBNull.Value;
        }
    }
    public IGenericDbReader ExecuteReader()
    {
        if (this.Connection?.State != ConnectionState.Open)
            throw new InvalidOperationException("The connection is not open.");
        DataTable[] results = [.. database.Run(name, this.values)];
        return new InMemoryReader(new InMemoryDataReader(results is [] ? [new DataTable()] : results));
    }
    /// <summary>
    /// The cancellation token is ignored and the procedure runs to the end before the task is
    /// returned, unlike SqlCommand.ExecuteReaderAsync, which can be cancelled while it runs.
    /// </summary>
    public Task<IGenericDbReader> ExecuteReaderAsync(CancellationToken cancellationToken = default) => Task.FromResult(this.ExecuteReader());
    public void Dispose()
    {
    }
    public ValueTask DisposeAsync() => ValueTask.CompletedTask;
}

/// <summary>
/// Reads result tables through a DataTableReader, and also reads string columns in chunks, as
/// GenericDbReader.GetString does (DataTableReader.GetChars takes only char[] columns).
/// </summary>
internal sealed class InMemoryDataReader(DataTable[] tables) : DbDataReader
{
    private readonly DataTableReader inner = new(tables);

    public override long GetChars(int ordinal, long dataIndex, char[]? buffer, int bufferIndex, int length)
    {
        if (this.inner.GetValue(ordinal) is not string text)
            return this.inner.GetChars(ordinal, dataIndex, buffer, bufferIndex, length);
        if (buffer is null)
            return text.Length;
        var count = (int)Math.Clamp(text.Length - dataIndex, 0, length);
        text.CopyTo((int)dataIndex, buffer, bufferIndex, count);
        return count;
    }

    public override int Depth => this.inner.Depth;
    public override int FieldCount => this.inner.FieldCount;
    public override bool HasRows => this.inner.HasRows;
    public override bool IsClosed => this.inner.IsClosed;
    public override int RecordsAffected => this.inner.RecordsAffected;
    public override object this[int ordinal] => this.inner[ordinal];
    public override object this[string name] => this.inner[name];
    public override bool GetBoolean(int ordinal) => this.inner.GetBoolean(ordinal);
    public override byte GetByte(int ordinal) => this.inner.GetByte(ordinal);
    public override long GetBytes(int ordinal, long dataOffset, byte[]? buffer, int bufferOffset, int length) => this.inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
    public override char GetChar(int ordinal) => this.inner.GetChar(ordinal);
    public override string GetDataTypeName(int ordinal) => this.inner.GetDataTypeName(ordinal);
    public override DateTime GetDateTime(int ordinal) => this.inner.GetDateTime(ordinal);
    public override decimal GetDecimal(int ordinal) => this.inner.GetDecimal(ordinal);
    public override double GetDouble(int ordinal) => this.inner.GetDouble(ordinal);
    public override System.Collections.IEnumerator GetEnumerator() => this.inner.GetEnumerator();
    public override Type GetFieldType(int ordinal) => this.inner.GetFieldType(ordinal);
    public override float GetFloat(int ordinal) => this.inner.GetFloat(ordinal);
    public override Guid GetGuid(int ordinal) => this.inner.GetGuid(ordinal);
    public override short GetInt16(int ordinal) => this.inner.GetInt16(ordinal);
    public override int GetInt32(int ordinal) => this.inner.GetInt32(ordinal);
    public override long GetInt64(int ordinal) => this.inner.GetInt64(ordinal);
    public override string GetName(int ordinal) => this.inner.GetName(ordinal);
    public override int GetOrdinal(string name) => this.inner.GetOrdinal(name);
    public override string GetString(int ordinal) => this.inner.GetString(ordinal);
    public override object GetValue(int ordinal) => this.inner.GetValue(ordinal);
    public override int GetValues(object[] values) => this.inner.GetValues(values);
    public override bool IsDBNull(int ordinal) => this.inner.IsDBNull(ordinal);
    public override bool NextResult() => this.inner.NextResult();
    public override bool Read() => this.inner.Read();
    public override void Close() => this.inner.Close();
}

internal sealed class InMemoryReader(InMemoryDataReader reader) : GenericDbReader<InMemoryDataReader>(reader)
{
    public override YNIndicator GetYNIndicator(int ordinal) => this.Reader.GetValue(ordinal) switch
    {
        bool b => b,
        var v => YNIndicator.Parse(v.ToString())
    };
    public override Stream GetStream(int ordinal) => new MemoryStream((byte[])this.Reader.GetValue(ordinal), false);
}

internal sealed class InMemoryConnection(InMemoryDatabase database) : DbConnection
{
    private ConnectionState state = ConnectionState.Closed;

    public InMemoryDatabase Store => database;
    public override string ConnectionString { get; set; } = "in-memory";
    public override string Database => "in-memory";
    public override string DataSource => "in-memory";
    public override string ServerVersion => "1.0";
    public override ConnectionState State => this.state;

    public override void ChangeDatabase(string databaseName) => throw new NotSupportedException();
    public override void Open()
    {
        if (this.state == ConnectionState.Open)
            return;
        this.state = ConnectionState.Open;
        database.OpenConnections++;
    }
    public override void Close()
    {
        if (this.state != ConnectionState.Open)
            return;
        this.state = ConnectionState.Closed;
        database.OpenConnections--;
    }
    protected override void Dispose(bool disposing)
    {
        if (disposing)
            this.Close();
        base.Dispose(disposing);
    }
    /// <summary>
    /// Beginning a transaction accepts every pending change in the shared DataSet, and the
    /// isolation level is only stored and reported, so unlike a SQL Server transaction nothing is
    /// held apart from other connections.
    /// </summary>
    protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
    {
        lock (database.Data)
            database.Data.AcceptChanges();
        return new InMemoryTransaction(this, isolationLevel);
    }
    /// <summary>
    /// CreateCommand on this connection always throws, unlike SqlConnection, which returns a
    /// command bound to it.
    /// </summary>
    protected override DbCommand CreateDbCommand() => throw new NotSupportedException("Use stored procedures through InMemoryDatabaseContext.");
}

internal sealed class InMemoryTransaction(InMemoryConnection connection, IsolationLevel isolationLevel) : DbTransaction
{
    public override IsolationLevel IsolationLevel => isolationLevel;
    protected override DbConnection DbConnection => connection;

    /// <summary>
    /// Commit and Rollback act on every change in the shared DataSet since the last AcceptChanges,
    /// whichever connection made it, unlike SqlTransaction, which covers only its own connection's
    /// work and throws when used again after it has completed; neither method here checks for that.
    /// </summary>
    public override void Commit()
    {
        lock (connection.Store.Data)
            connection.Store.Data.AcceptChanges();
    }
    public override void Rollback()
    {
        lock (connection.Store.Data)
            connection.Store.Data.RejectChanges();
    }
}
