using System.Data.Common;

namespace Privobex.Data;

/// <summary>
/// A provider-neutral stored procedure command.
/// </summary>
public interface IGenericDbCommand : IDisposable, IAsyncDisposable
{
    DbConnection? Connection { get; set; }
    DbTransaction? Transaction { get; set; }
    string Name { get; }
    void Cancel();
    /// <summary>
    /// Copies the values of output and input-output parameters back into the arguments, in the
    /// order the command was created with.
    /// </summary>
    void CopyOutputValues(ReadOnlySpan<GenericDbParameter> args);
    IGenericDbReader ExecuteReader();
    Task<IGenericDbReader> ExecuteReaderAsync(CancellationToken cancellationToken = default);
}
