using System.Data.SqlClient;
using System.Reflection.Emit;

namespace Privobex.Data
{
    /// <summary>
    /// Base class for all stored procedures
    /// </summary>
    public abstract class WrappedSqlServerStoredProc : WrappedStoredProcedure<SqlServerDataFactory>
    {
        /// <summary>
        /// Binds all stored procedure wrappers to the SQL Server factory.
        /// </summary>
        protected WrappedSqlServerStoredProc() { }
    }
}
