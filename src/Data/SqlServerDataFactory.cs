/*
 * Runs SQL Server stored procedures through SqlClient. CreateCommand builds each command on a
 * fresh connection from CreateConnection, which opens it and, when UserName is set, first stores
 * that name in the session's CONTEXT_INFO. ExecuteNonQuery and ExecuteDataSet close the connection
 * once execution ends and then copy output parameter values back into the caller's list by
 * position. ExecuteReader instead hands the open connection to a DbDataResult, which releases it
 * together with the reader when the result is disposed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Privobex.Data
{
    /// <summary>
    /// SQL Server data access factory
    /// </summary>
    public class SqlServerDataFactory : DatabaseFactory
    {
        /// <summary>
        /// The user name is cast to binary because CONTEXT_INFO takes a varbinary, and the declared
        /// VARBINARY(128) holds at most 128 bytes.
        /// </summary>
        private const string SetUserContextSql = "DECLARE @B VARBINARY(128) SET @B = CAST(@User_Name AS VARBINARY(255)) SET CONTEXT_INFO @B ";

        /// <summary>
        /// Initializes a new instance of the SqlServerDataFactory class
        /// </summary>
        public SqlServerDataFactory()
            : base()
        {
        }

        public override void ExecuteNonQuery(string storedProcName, IList<GenericDbParameter> parameters)
        {
            using (var cmd = this.CreateCommand(storedProcName, parameters))
            {
                try
                {
                    cmd.ExecuteNonQuery();
                }
                finally
                {
                    // Closes the connection even when execution throws, while the using block
                    // still disposes the command; the output values stay on the parameters, so
                    // AssignOutParameters can read them afterwards.
                    cmd?.Connection?.Close();

                }

                // assign Out parameters
                AssignOutParameters(parameters, cmd.Parameters);
            }
        }

        public override DataSet ExecuteDataSet(string storedProcName, string[] tableNames, IList<GenericDbParameter> parameters)
        {
            DataSet retVal = new DataSet();
            using (var cmd = this.CreateCommand(storedProcName, parameters))
            {
                try
                {
                    // Load reads each result set into a table, naming the tables in order from
                    // tableNames.
                    retVal.Load(cmd.ExecuteReader(), LoadOption.Upsert, tableNames);
                }
                finally
                {
                    cmd?.Connection?.Close();
                }

                // assign Out parameters
                AssignOutParameters(parameters, cmd.Parameters);
            }

            return retVal;
        }

        public override IDbDataResult ExecuteReader(string storedProcName, IList<GenericDbParameter> parameters)
        {
            var cmd = this.CreateCommand(storedProcName, parameters);
            try
            {
                // CreateCommand already opens the connection through CreateConnection, so this
                // check only matters when an override returns a closed connection.
                if (cmd.Connection.State == ConnectionState.Closed)
                    cmd.Connection.Open();

                // Ownership of the command and its open connection passes to DbDataResult, so the
                // caller must dispose the result to release the connection.
                return new DbDataResult(cmd);
            }
            catch
            {
                // On failure, including ExecuteReader throwing inside the DbDataResult
                // constructor, nothing else owns the command yet, so its connection and the
                // command are disposed here.
                if (cmd != null)
                {
                    if (cmd.Connection != null)
                        cmd.Connection.Dispose();

                    cmd.Dispose();
                }
                throw;
            }
        }

        protected virtual SqlCommand CreateCommand(string storedProcName, IEnumerable<GenericDbParameter> parameters)
        {
            SqlCommand cmd = null;

            try
            {
                cmd = new SqlCommand()
                {
                    CommandText = storedProcName,
                    Connection = this.CreateConnection(),
                    CommandType = CommandType.StoredProcedure
                };

                // A null Timeout keeps SqlCommand's default command timeout.
                if (this.Timeout != null)
                    cmd.CommandTimeout = this.Timeout.Value;

                // Parameters are added in list order because AssignOutParameters later pairs them
                // with the caller's list by index.
                foreach (var param in parameters)
                {
                    // A null value is replaced with DBNull.Value so the parameter is passed as SQL
                    // NULL.
                    cmd.Parameters.Add(new SqlParameter()
                    {
                        ParameterName = param.Name,
                        DbType = param.DbType,
                        Size = param.Size,
                        Direction = param.Direction,
                        Value = param.Value == null ? DBNull.Value : param.Value
                    });
                }

                return cmd;
            }
            catch
            {
                // The command is never returned when building it fails, so the connection that was
                // just opened is closed here.
                if (cmd != null && cmd.Connection != null) cmd.Connection.Close();
                throw;
            }
        }

        protected virtual SqlConnection CreateConnection()
        {
            var cn = new SqlConnection(this.GetConnectionString());
            // Opened here, before the context command runs, so every command built on it starts
            // with an open connection.
            cn.Open();

            try
            {
                // Skipped when UserName is null or empty, which leaves the session's CONTEXT_INFO
                // untouched.
                if (!string.IsNullOrEmpty(this.UserName))
                {
                    // assign the UserName context if needed.
                    // for MSDE access, see http://www.microsoft.com/resources/documentation/windowsxp/all/proddocs/en-us/sql_bat_sqlcontextinfo.mspx

                    using (var cmd = new SqlCommand(SetUserContextSql, cn))
                    {
                        // The name is passed as a parameter of up to 255 characters rather than
                        // placed into the SQL text.
                        cmd.Parameters.Add("@User_Name", SqlDbType.VarChar, 255).Value = this.UserName;
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch
            {
                // Closes the opened connection if setting the context fails, then rethrows the
                // original exception.
                if (cn != null)
                {
                    cn.Close();
                }
                throw;
            }

            return cn;
        }
    }
}
