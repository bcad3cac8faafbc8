using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;

namespace Privobex.Data
{
    /// <summary>
    /// Base class for all Database Factory classes.  Should only be used for classes inheriting WrappedStoredProcedure
    /// </summary>
    /// <remarks>
    /// The Database Factory classes are responsible for creating connections from the connection pool, executing
    /// the stored procedure, and transforming the results into .NET strong-typed objects.
    /// </remarks>
    public abstract class DatabaseFactory : IDatabaseExecuter
    {
        /// <summary>
        /// The connection string is read from app settings once per process and cached; a missing
        /// key yields null and each connection attempt then fails.
        /// </summary>
        private static readonly Lazy<string> getConnectionString = new Lazy<string>(() => ConfigurationManager.AppSettings["TalroVel.DbConnectionString"], System.Threading.LazyThreadSafetyMode.PublicationOnly);

        protected DatabaseFactory()
        {
        }

        public string UserName { get; set; }
        protected int? Timeout { get; set; }
        /// <summary>
        /// Explicit implementation lets callers holding the interface set the timeout while it
        /// stays protected on the class.
        /// </summary>
        int? IDatabaseExecuter.Timeout { get { return this.Timeout; } set { this.Timeout = value; } }

        protected virtual string GetConnectionString()
        {
            return getConnectionString.Value;
        }

        public abstract void ExecuteNonQuery(string storedProcName, IList<GenericDbParameter> parameters);
        public abstract DataSet ExecuteDataSet(string storedProcName, string[] tableNames, IList<GenericDbParameter> parameters);
        public abstract IDbDataResult ExecuteReader(string storedProcName, IList<GenericDbParameter> parameters);

        /// <summary>
        /// Since .NET does not support Out parameters, but instead uses Input/Output, the need to push the result values
        /// back into the source parameter is required. This method is shared among the ADO implementations
        /// </summary>
        /// <param name="input">Source Parameters</param>
        /// <param name="results">Results from a Stored Proc call</param>
        protected static void AssignOutParameters(IList<GenericDbParameter> input, DbParameterCollection results)
        {
            // Relies on results being in the same order and count as input, which holds when the
            // command's parameters were added one per input entry.
            for (int i = 0; i < input.Count; i++)
            {
                ParameterDirection direction = results[i].Direction;
                if (direction == ParameterDirection.InputOutput || direction == ParameterDirection.Output)
                {
                    // Only output and input/output values are copied back; input-only parameters
                    // keep the caller's value, including DBNull.
                    input[i].Value = results[i].Value;
                }
            }
        }

        /// <summary>
        /// This class is used to wrap a DbCommand that has been executed, but isn't ready for closing,
        /// this way the reader and associated command can be cleaned up gently, after all records have
        /// been iterated.
        /// </summary>
        protected sealed class DbDataResult : IDbDataResult
        {
            /// <summary>
            /// Executing the reader here means the command's connection must already be open.
            /// </summary>
            public DbDataResult(DbCommand command)
            {
                this.command = command;
                Reader = command.ExecuteReader();
            }

            public DbDataReader Reader { get; private set; }
            /// <summary>
            /// Disposal order is reader, then connection, then command, so the reader is closed
            /// before the connection it reads from goes away.
            /// </summary>
            public void Dispose()
            {
                if (Reader != null) Reader.Dispose();
                if (command != null)
                {
                    if (command.Connection != null) command.Connection.Dispose();
                    command.Dispose();
                }
            }

            private DbCommand command;
        }
    }
}
