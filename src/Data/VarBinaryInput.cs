namespace Privobex.Data;

/// <summary>
/// Binary data passed to a stored procedure as a varbinary argument.
/// </summary>
public sealed class VarBinaryInput(byte[] data)
{
    public byte[] Data { get; } = data ?? throw new ArgumentNullException(nameof(data));
}
