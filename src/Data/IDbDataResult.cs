namespace Privobex.Data;

/// <summary>
/// The open result of a stored procedure call; disposing it reports the call's statistics.
/// </summary>
public interface IDbDataResult : IDisposable, IAsyncDisposable
{
    IGenericDbReader Reader { get; }
    void CopyOutputValues(ReadOnlySpan<GenericDbParameter> args);
    void SetRowCount(int rowCount);
    void IncrementRowCount();
    void SetError(Exception error);
}
