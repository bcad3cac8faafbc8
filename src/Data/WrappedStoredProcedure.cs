/*
 * Wraps one stored procedure call per instance: subclasses add parameters with AddParam, then call
 * an Execute method, which passes ProcedureName and the accumulated parameter list to an
 * IDatabaseExecuter. The executer is created lazily on first use through GetDataFactory, and the
 * generic subclass supplies it by constructing TDataFactory through a cached dynamic-method
 * delegate. After execution, output values written back into the list can be read with
 * GetParamVal.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;

namespace Privobex.Data
{
    /// <summary>
    /// Base class for all stored procedures
    /// </summary>
    public abstract class WrappedStoredProcedure
    {
        private List<GenericDbParameter> _Params = new List<GenericDbParameter>();
        /// <summary>
        /// Created on first access, so constructing a wrapper builds no executer until it executes
        /// or its Timeout is touched.
        /// </summary>
        private Lazy<IDatabaseExecuter> dataFactory;

        protected WrappedStoredProcedure()
        {
            this.dataFactory = new Lazy<IDatabaseExecuter>(this.GetDataFactory);
        }

        /// <summary>
        /// Both accessors create the executer if needed, so a timeout set before executing applies
        /// to every later call on this instance.
        /// </summary>
        public int? Timeout
        {
            get { return this.dataFactory.Value.Timeout; }
            set { this.dataFactory.Value.Timeout = value; }
        }

        protected void AddParam(string parameterName, DbType dbType, int size, ParameterDirection direction, object value)
        {
            this._Params.Add(new GenericDbParameter(parameterName, dbType, size, direction, value));
        }

        protected T GetParamVal<T>(string paramName)
        {
            var length = this._Params.Count;
            for (int i = 0; i < length; i++)
            {
                if (this._Params[i].Name == paramName)
                {
                    // A DBNull value, such as a NULL output parameter, becomes default(T);
                    // otherwise the value is cast directly, so for value types T must match the
                    // stored type exactly.
                    return this._Params[i].Value == Convert.DBNull ? default(T) : (T)this._Params[i].Value;
                }
            }

            // Thrown when no parameter has the given name, and names are compared
            // case-sensitively.
            throw new ArgumentException();
        }

        protected abstract IDatabaseExecuter GetDataFactory();

        /// <summary>
        /// Returns the name of the stored procedure. The default implementation returns the class name, as
        /// stored procedures are usually aligned to the wrapper name
        /// </summary>
        protected virtual string ProcedureName
        {
            get { return this.GetType().Name; }
        }

        public DataSet ExecuteDataSet(params string[] tableNames)
        {
            return this.dataFactory.Value.ExecuteDataSet(this.ProcedureName, tableNames, this._Params);
        }

        public DataTable ExecuteDataTable()
        {
            return this.ExecuteDataSet("Table1").Tables[0];
        }

        public DataRow ExecuteDataRow()
        {
            var table = this.ExecuteDataTable();
            // Returns null when the first table has no rows, and any rows after the first are
            // ignored.
            return table.Rows.Count > 0 ? table.Rows[0] : null;
        }

        public void ExecuteNonQuery()
        {
            this.dataFactory.Value.ExecuteNonQuery(this.ProcedureName, this._Params);
        }

        /// <summary>
        /// Method that will read resulting resource into an enumerable list of TRow instances.
        /// </summary>
        /// <typeparam name="TRow">The type of result to read.</typeparam>
        /// <returns>An IList of TRow instances containing the resulting set.</returns>
        protected IEnumerable<TRow> ExecuteDataReader<TRow>()
            where TRow : class, new()
        {
            // The call is passed as a delegate, so the procedure runs only when StrongDataReader
            // invokes it.
            return StrongDataReader.Read<TRow>(() => this.dataFactory.Value.ExecuteReader(this.ProcedureName, this._Params));
        }
    }

    public abstract class WrappedStoredProcedure<TDataFactory> : WrappedStoredProcedure
        where TDataFactory : IDatabaseExecuter, new()
    {
        /// <summary>
        /// Built once per TDataFactory; with PublicationOnly, racing threads may each build a
        /// delegate, but all of them use the first one published.
        /// </summary>
        private static readonly Lazy<Func<TDataFactory>> getFactory = new Lazy<Func<TDataFactory>>(WrappedStoredProcedure<TDataFactory>.BuildFactory, System.Threading.LazyThreadSafetyMode.PublicationOnly);

        protected WrappedStoredProcedure()
        {
        }

        protected sealed override IDatabaseExecuter GetDataFactory()
        {
            // Invoked once per wrapper through the lazy field, so each wrapper gets its own
            // executer and its own Timeout.
            return getFactory.Value.Invoke();
        }

        private static Func<TDataFactory> BuildFactory()
        {
            var method = new DynamicMethod(string.Empty, typeof(TDataFactory), null, typeof(TDataFactory));
            var il = method.GetILGenerator();

            // Emits the equivalent of new TDataFactory() through the public parameterless
            // constructor that the new() constraint guarantees.
            il.Emit(OpCodes.Newobj, typeof(TDataFactory).GetConstructor(Type.EmptyTypes));
            il.Emit(OpCodes.Ret);

            return (Func<TDataFactory>)method.CreateDelegate(typeof(Func<TDataFactory>));
        }
    }
}
