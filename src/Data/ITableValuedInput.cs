using Microsoft.Data.SqlClient.Server;

namespace Privobex.Data;

/// <summary>
/// A row of a table-valued parameter.
/// </summary>
public interface ITableValuedInput
{
    SqlDataRecord ToSqlDataRecord();
}
