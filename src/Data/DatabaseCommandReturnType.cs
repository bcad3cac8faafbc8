namespace Privobex.Data;

/// <summary>
/// What a stored procedure call returns.
/// </summary>
public enum DatabaseCommandReturnType
{
    Void,
    Table
}
