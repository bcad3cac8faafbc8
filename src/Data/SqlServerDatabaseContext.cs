/*
 * Supplies SQL Server connections, commands and readers to the shared DatabaseContext execution
 * path. Each new connection is opened and, when user context is enabled and a user name is set,
 * tags the session with that name through CONTEXT_INFO before it is handed out. Stored-procedure
 * commands are built from GenericDbParameter arrays, with table-valued inputs streamed as
 * SqlDataRecord sequences, and are wrapped so that readers run with sequential access. Execution
 * through the base class is retried on SqlException number 1205, up to five attempts in all.
 */
#nullable enable
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Data;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Microsoft.Data.SqlClient.Server;

namespace Privobex.Data;

/// <summary>
/// Represents a database context for Microsoft SQL Server.
/// </summary>
/// <remarks>
/// In most cases, <see cref="DatabaseContext"/> can be used directly, this type should only be necessary
/// for advanced scenarios where <see cref="IDbDataResult"/> methods are necessary.
/// </remarks>
public class SqlServerDatabaseContext : DatabaseContext
{
    /// <summary>
    /// Casts the user name to varbinary and stores it as the session's CONTEXT_INFO, which later
    /// statements on the same connection can read.
    /// </summary>
    private const string SetUserContextSql = "DECLARE @B VARBINARY(128) SET @B = CAST(@User_Name AS VARBINARY(255)) SET CONTEXT_INFO @B";

    /// <summary>
    /// Initializes a new instance of the <see cref="SqlServerDatabaseContext"/> class.
    /// </summary>
    public SqlServerDatabaseContext() : base()
    {
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="SqlServerDatabaseContext"/> class.
    /// </summary>
    /// <param name="keepConnection">True if the connection should be kept open once result streams are closed. The default behavior is to return the connection to the connection pool.</param>
    public SqlServerDatabaseContext(bool keepConnection) : base(keepConnection)
    {
    }

    protected internal override DbConnection CreateConnection()
    {
        var connection = new SqlConnection(this.GetConnectionString());
        // Any failure while opening or setting the context disposes the connection and rethrows,
        // so callers never receive a half-initialised connection.
        try
        {
            connection.Open();
            // A null or empty user name skips the context command even when the feature is
            // enabled.
            if (this.EnableUserContext && this.UserName is { Length: > 0 } userName)
            {
                using var cmd = new SqlCommand(SetUserContextSql, connection);
                cmd.Parameters.Add("@User_Name", SqlDbType.VarChar, 255).Value = userName;
                cmd.ExecuteNonQuery();
            }
        }
        catch
        {
            connection?.Dispose();
            throw;
        }

        return connection;
    }

    protected internal override async Task<DbConnection> CreateConnectionAsync()
    {
        var connection = new SqlConnection(this.GetConnectionString());
        try
        {
            await connection.OpenAsync().ConfigureAwait(false);

            if (this.EnableUserContext && this.UserName is { Length: > 0} userName)
            {
                using var cmd = new SqlCommand(SetUserContextSql, connection);
                cmd.Parameters.Add("@User_Name", SqlDbType.VarChar, 255).Value = userName;
                await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
            }
        }
        catch
        {
            connection?.Dispose();
            throw;
        }

        return connection;
    }

    protected internal override IGenericDbCommand CreateCommand(string storedProcName, ReadOnlySpan<GenericDbParameter> parameters, DatabaseCommandReturnType returnType, DbConnection connection)
    {
        var cmd = new SqlCommand(storedProcName, (SqlConnection)connection) { CommandType = CommandType.StoredProcedure };
        // Without a configured timeout, the SqlCommand keeps its own default.
        if (this.Timeout is not null)
            cmd.CommandTimeout = this.Timeout.GetValueOrDefault();

        // Parameters are added in the span's order, and CopyOutputValues relies on that order to
        // match them by index.
        foreach (var param in parameters)
        {
            var sqlParam = new SqlParameter
            {
                ParameterName = param.Name,
                Size = param.Size,
                Direction = param.Direction,
                Value = GetValue(param),
            };
            // Structured parameters use SqlDbType.Structured so SqlClient sends the value as a
            // table; all others take their DbType.
            if (param.Structured)
            {
                sqlParam.SqlDbType = SqlDbType.Structured;
            }
            else
            {
                sqlParam.DbType = param.DbType;
            }
            cmd.Parameters.Add(sqlParam);
        }

        return new SqlServerCommand(cmd);
    }

    internal override DbResult ExecuteInternal(string storedProcName, GenericDbParameter[] parameters, DatabaseCommandReturnType returnType)
    {
        // Each pass runs the base execution anew; only a SqlException numbered 1205 is caught and
        // retried, and any other exception propagates at once.
        var retryCount = 0;
        DbResult? res = null;
        while (true)
        {
            try
            {
                return res = base.ExecuteInternal(storedProcName, parameters, returnType);
            }
            catch (SqlException ex) when (ex.Number == 1205)
            {
                retryCount++;
                // The counter reaches 5 on the fifth failure, so at most five attempts run before
                // the exception is rethrown.
                if (retryCount >= 5)
                {
                    throw;
                }
                else
                {
                    res?.Reader?.Dispose();
                }
            }
        }
    }
    internal override async Task<IDbDataResult> ExecuteInternalAsync(string storedProcName, GenericDbParameter[] parameters, DatabaseCommandReturnType returnType)
    {
        var retryCount = 0;
        IDbDataResult? res = null;
        while (true)
        {
            try
            {
                return res = await base.ExecuteInternalAsync(storedProcName, parameters, returnType).ConfigureAwait(false);
            }
            catch (SqlException ex) when (ex.Number == 1205)
            {
                retryCount++;
                if (retryCount >= 5)
                {
                    throw;
                }
                else
                {
                    res?.Reader?.Dispose();
                }
            }
        }
    }

    /// <summary>
    /// Supports: <see cref="IEnumerable{SqlDataRecord}"/>, <see cref="ITableValuedInput"/>
    /// </summary>
    private sealed class SqlServerCommand : IGenericDbCommand
    {
        private readonly SqlCommand command;

        public SqlServerCommand(SqlCommand command) => this.command = command;

        public DbConnection? Connection
        {
            get => this.command.Connection;
            set => this.command.Connection = (SqlConnection?)value;
        }
        public DbTransaction? Transaction
        {
            get => this.command.Transaction;
            set => this.command.Transaction = (SqlTransaction?)value;
        }
        public string Name => this.command.CommandText;

        public void Cancel() => this.command.Cancel();
        /// <summary>
        /// Matches args to command parameters by position, so args must be the same parameters in
        /// the same order that were given to CreateCommand; only output and input-output values are
        /// copied back.
        /// </summary>
        public void CopyOutputValues(ReadOnlySpan<GenericDbParameter> args)
        {
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i].Direction is ParameterDirection.InputOutput or ParameterDirection.Output)
                {
                    args[i].Value = this.command.Parameters[i].Value;
                }
            }
        }
        public void Dispose() => this.command.Dispose();
        public ValueTask DisposeAsync() => this.command.DisposeAsync();
        /// <summary>
        /// SequentialAccess requires columns to be read in increasing ordinal order and lets large
        /// values be streamed instead of buffered whole.
        /// </summary>
        public IGenericDbReader ExecuteReader() => new SqlServerDbReader(this.command.ExecuteReader(CommandBehavior.SequentialAccess));
        public async Task<IGenericDbReader> ExecuteReaderAsync(CancellationToken cancellationToken = default)
        {
            var reader = await this.command.ExecuteReaderAsync(CommandBehavior.SequentialAccess, cancellationToken).ConfigureAwait(false);
            return new SqlServerDbReader(reader);
        }
        private sealed class SqlServerDbReader : GenericDbReader<SqlDataReader>
        {
            public SqlServerDbReader(SqlDataReader reader) : base(reader)
            {
            }

            /// <summary>
            /// Labels the value read by the base reader with DateTimeKind.Utc.
            /// </summary>
            public override DateTime GetDateTime(int ordinal) => base.GetDateTime(ordinal).SetKind(DateTimeKind.Utc);

            public override YNIndicator GetYNIndicator(int ordinal)
            {
                // Reads only the first character of the column: 'Y' or 'y' gives true, anything
                // else false, and the bool is converted to YNIndicator.
                var buffer = this.GetCharBuffer(1);
                this.Reader.GetChars(ordinal, 0, buffer, 0, 1);
                return buffer[0] is 'Y' or 'y';
            }

            public override Persisted<T> GetPersisted<T>(int ordinal)
            {
                // SqlClient's own XmlReader over the column replaces the base stream-based reader,
                // and read failures still yield an invalid Persisted.
                using var reader = this.Reader.GetXmlReader(ordinal);
                return Persisted<T>.Read(reader);
            }
        }
    }

    internal static object GetValue(GenericDbParameter p)
    {
        // Table-valued inputs are converted lazily, each item becoming a SqlDataRecord only as
        // SqlClient enumerates; an empty sequence becomes null, since SqlClient rejects a record
        // sequence with no rows.
        if (p.Value is IEnumerable<ITableValuedInput> ti)
            return NullIfEmpty(ti.Select(i => i.ToSqlDataRecord()))!;
        if (p.Value is IEnumerable<SqlDataRecord> d)
            return NullIfEmpty(d)!;
        // A structured parameter that is null or DBNull is sent as no rows; any other DBNull is
        // sent as is.
        if (p.Structured && (p.Value == null || p.Value == DBNull.Value))
            return null!;
        // Null scalar values become DBNull so they are sent as SQL NULL rather than treated as an
        // unset value.
        return p.Value ?? DBNull.Value;
    }
    private static IEnumerable<SqlDataRecord>? NullIfEmpty(IEnumerable<SqlDataRecord> source)
    {
        // Peeks one element to detect emptiness without buffering the sequence; if that peek
        // throws, the enumerator is disposed before the exception is rethrown.
        var enumerator = source.GetEnumerator();
        try
        {
            // An empty source disposes its enumerator here, because no iterator will take
            // ownership of it.
            if (!enumerator.MoveNext())
            {
                enumerator.Dispose();
                return null;
            }
        }
        catch
        {
            enumerator.Dispose();
            throw;
        }

        // The enumerator, already positioned on its first element, passes to Iterator, which then
        // owns and disposes it.
        return Iterator(enumerator);
    }
    /// <summary>
    /// The do-while yields the element NullIfEmpty already fetched before moving on; for three
    /// records it yields that one, then two more as MoveNext succeeds, and stops when MoveNext
    /// returns false. The using block disposes the enumerator at the end or when the consumer stops
    /// early.
    /// </summary>
    internal static IEnumerable<SqlDataRecord> Iterator(IEnumerator<SqlDataRecord> enumerator)
    {
        using (enumerator)
        {
            do
            {
                yield return enumerator.Current;
            }
            while (enumerator.MoveNext());
        }
    }
}
