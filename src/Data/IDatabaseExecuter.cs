/*
 * Runs stored procedures by name with a shared parameter list and an optional command timeout,
 * returning nothing, a DataSet or a reader result.
 */
using System.Collections.Generic;
using System.Data;

namespace Privobex.Data
{
    /// <summary>
    /// Base interface for all DatabaseFactory implementations
    /// </summary>
    public interface IDatabaseExecuter
    {
        int? Timeout { get; set; }
        void ExecuteNonQuery(string storedProcName, IList<GenericDbParameter> parameters);
        DataSet ExecuteDataSet(string storedProcName, string[] tableNames, IList<GenericDbParameter> parameters);
        IDbDataResult ExecuteReader(string storedProcName, IList<GenericDbParameter> parameters);
    }
}
