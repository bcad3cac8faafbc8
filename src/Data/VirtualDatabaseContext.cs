/*
 * Passes connection, command and connection string creation on to an inner context given at
 * construction, while the base class receives only the keepConnection flag. Disposing this context
 * also disposes the inner one, before base disposal runs.
 */
using System.Data.Common;
using System.Threading.Tasks;

namespace Privobex.Data
{
    /// <summary>
    /// Wraps a <see cref="DatabaseContext"/> and forwards connection and command creation to it.
    /// </summary>
    [Undisclosed]
    public abstract class VirtualDatabaseContext : DatabaseContext
    {
        private readonly DatabaseContext context;

        protected VirtualDatabaseContext(DatabaseContext context, bool keepConnection)
            : base(keepConnection)
        {
            this.context = context;
        }

        /// <summary>
        /// The caller's connection is passed through unchanged, so the inner context builds the
        /// command for that same connection.
        /// </summary>
        protected internal override IGenericDbCommand CreateCommand(string storedProcName, ReadOnlySpan<GenericDbParameter> parameters, DatabaseCommandReturnType returnType, DbConnection connection)
        {
            return this.context.CreateCommand(storedProcName, parameters, returnType, connection);
        }
        protected internal override DbConnection CreateConnection()
        {
            return this.context.CreateConnection();
        }
        protected internal override Task<DbConnection> CreateConnectionAsync()
        {
            return this.context.CreateConnectionAsync();
        }
        protected internal override string GetConnectionString()
        {
            return this.context.GetConnectionString();
        }
        protected override void Dispose(bool disposing)
        {
            // Runs for either value of disposing and before base.Dispose, so the inner context is
            // released first.
            this.context.Dispose();
            base.Dispose(disposing);
        }
    }
}
