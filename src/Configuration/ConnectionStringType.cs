namespace Privobex.Configuration;

/// <summary>
/// The kind of database a connection string points at.
/// </summary>
public enum ConnectionStringType
{
    SqlServer,
    Postgres
}
