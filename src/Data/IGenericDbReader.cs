namespace Privobex.Data;

/// <summary>
/// A provider-neutral reader over the result sets of a stored procedure call.
/// </summary>
public interface IGenericDbReader : IDisposable, IAsyncDisposable
{
    int FieldCount { get; }
    bool SkipResultSet { get; }
    byte[] GetBytes(int ordinal);
    Type GetFieldType(int ordinal);
    TValue GetFieldValue<TValue>(int ordinal);
    YNIndicator GetYNIndicator(int ordinal);
    DateTime GetDateTime(int ordinal);
    Persisted<T> GetPersisted<T>(int ordinal);
    string GetName(int ordinal);
    object GetObject(int ordinal);
    int GetOrdinal(string name);
    Stream GetStream(int ordinal);
    string GetString(int ordinal);
    bool IsNull(int ordinal);
    Task<bool> IsNullAsync(int ordinal);
    bool NextResult();
    Task<bool> NextResultAsync();
    bool Read();
    Task<bool> ReadAsync(CancellationToken cancellationToken = default);
}
