using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

namespace Privobex.Data
{
    /// <summary>
    /// Contains extension methods associated with the DataSet class.
    /// </summary>
    public static class DataTableExtensions
    {
        /// <summary>
        /// Delegate that represents how to initialize a class of type T from a DataRow instance.
        /// </summary>
        /// <typeparam name="T">The type of class to return.</typeparam>
        /// <param name="row">The row to reference in the initialization process.</param>
        /// <param name="strings">The memory optimizer to make string instances less redundant.</param>
        /// <returns>I instance of type T containing data from the provided row.</returns>
        private delegate T InstanceFactory<T>(DataRow row, StringInterner strings);

        /// <summary>
        /// Represents a DataTable instance that is usable as a IList(Of TResult) or IEnumerable(Of TResult) instance.
        /// </summary>
        /// <typeparam name="TResult">The type of elements that this object can expose. This must be a IDataResult type.</typeparam>
        /// <param name="table">The table to use.</param>
        /// <returns>An object that can be enumerated as a List or IEnumerable object of TResult type.</returns>
        public static IEnumerable<TResult> AsStrongTyped<TResult>(this DataTable table)
            where TResult : class, new()
        {
            // Checked eagerly so the error surfaces at the call rather than at first enumeration.
            if (table == null)
                throw new ArgumentNullException("table");

            return new AdapterFactory<TResult>.TableEnumerable(table);
        }

        /// <summary>
        /// Get the built in method that accesses a single element of a DataRow.
        /// </summary>
        private static readonly MethodInfo DataRowIndexer = typeof(DataRow).GetProperty("Item", typeof(object), new Type[] { typeof(string) }).GetGetMethod();

        private static readonly MethodInfo _IndicatorUnbox = typeof(DataTableExtensions).GetMethod("IndicatorUnbox", BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly MethodInfo _IndicatorDBNullUnbox = typeof(DataTableExtensions).GetMethod("IndicatorDBNullUnbox", BindingFlags.NonPublic | BindingFlags.Static);

        private static readonly MethodInfo _DBNullUnbox = typeof(DataTableExtensions).GetMethod("DBNullUnbox", BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly MethodInfo _DBNullCastClass = typeof(DataTableExtensions).GetMethod("DBNullCastClass", BindingFlags.NonPublic | BindingFlags.Static);

        /// <summary>
        /// Gets whether or not the specified type is nullable.
        /// </summary>
        /// <param name="t">The type to check.</param>
        /// <returns>True if the type is nullable, otherwise false.</returns>
        private static bool IsNullable(Type t)
        {
            // Reference types and Nullable<T> count as nullable; any other value type is unboxed
            // directly and throws on DBNull.
            return t.IsClass || (t.IsGenericType && (t.GetGenericTypeDefinition() == typeof(Nullable<>)));
        }

        private static TResult DBNullCastClass<TResult>(object value)
            where TResult : class
        {
            if (value == DBNull.Value)
                return null;

            return (TResult)value;
        }

        /// <summary>
        /// Converts DBNull to a Nullable type.
        /// </summary>
        private static TResult? DBNullUnbox<TResult>(object value)
            where TResult : struct
        {
            if (value == DBNull.Value)
                return null;

            return (TResult)value;
        }

        /// <summary>
        /// No DBNull check: a null column mapped to a non-nullable YNIndicator fails here.
        /// </summary>
        private static YNIndicator IndicatorUnbox(object value)
        {
            return (YNIndicator)value.ToString();
        }

        private static YNIndicator? IndicatorDBNullUnbox(object value)
        {
            if (value == DBNull.Value)
                return null;

            return (YNIndicator?)(YNIndicator)value.ToString();
        }

        /// <summary>
        /// Shares one instance per distinct string value across the rows of one table, so repeated
        /// column values do not each hold a copy; interned strings are reused as is.
        /// </summary>
        private sealed class StringInterner : ConcurrentDictionary<string, string>
        {
            public StringInterner()
                : base(1, 50)
            {
            }

            public string Intern(string s)
            {
                if (s == null)
                    return null;

                // Checks the runtime intern pool first and only then the per-table dictionary, so
                // the dictionary grows only with non-interned values.
                return string.IsInterned(s) ?? this.GetOrAdd(s, s);
            }
        }

        private static readonly MethodInfo _InternString = typeof(StringInterner).GetMethod("Intern", BindingFlags.Instance | BindingFlags.Public);

        private static class AdapterFactory<T>
            where T : class, new()
        {
            /// <summary>
            /// If the adapter cannot be built, for example a property without a setter or a type
            /// mismatch, every row access throws an InvalidOperationException holding the cause.
            /// </summary>
            static AdapterFactory()
            {
                try
                {
                    DataTableExtensions.AdapterFactory<T>.Adapter = DataTableExtensions.AdapterFactory<T>.BuildAdapter();
                }
                catch (Exception ex)
                {
                    // optimistically attempt to build an optimized adapter for the table
                    DataTableExtensions.AdapterFactory<T>.Adapter = (row, strings) => throw new InvalidOperationException("The rows of a table cannot be read as " + typeof(T).Name + ".", ex);
                }
            }

            public static InstanceFactory<T> Adapter { get; private set; }

            private static InstanceFactory<T> BuildAdapter()
            {
                // Associating the method with DataTableExtensions lets the emitted code call the
                // private unbox helpers.
                var method = new DynamicMethod(string.Empty, typeof(T), new[] { typeof(DataRow), typeof(StringInterner) }, typeof(DataTableExtensions));
                var il = method.GetILGenerator();
                il.Emit(OpCodes.Newobj, typeof(T).GetConstructor(Type.EmptyTypes));

                // Every public property is mapped, so each one needs a matching column, or an
                // AmbientValue naming one, and a public setter.
                foreach (var property in typeof(T).GetProperties())
                {
                    var header = property.GetCustomAttribute<AmbientValueAttribute>();

                    // Duplicates the new object so one copy is consumed by the setter and one
                    // stays on the stack for the next property and the return.
                    il.Emit(OpCodes.Dup);

                    // For strings the StringInterner is pushed before the row so it becomes the
                    // target of the later Intern call.
                    if (property.PropertyType == typeof(string))
                        il.Emit(OpCodes.Ldarg_1);

                    // load the reference to the data row
                    il.Emit(OpCodes.Ldarg_0);

                    // load the column name onto the stack
                    il.Emit(OpCodes.Ldstr, header == null ? property.Name : header.Value.ToString());

                    // call the row indexer with the pushed value (pops the two previously pushed values off the stack)
                    il.Emit(OpCodes.Callvirt, DataRowIndexer);

                    // The order of checks matters: YNIndicator types first, then non-nullable
                    // value types, then reference types, then Nullable<T>.
                    if (property.PropertyType == typeof(YNIndicator))
                        il.Emit(OpCodes.Call, _IndicatorUnbox);
                    else if (property.PropertyType == typeof(YNIndicator?))
                        il.Emit(OpCodes.Call, _IndicatorDBNullUnbox);
                    else if (!DataTableExtensions.IsNullable(property.PropertyType))
                        il.Emit(OpCodes.Unbox_Any, property.PropertyType);
                    else if (property.PropertyType.IsClass)
                        il.Emit(OpCodes.Call, _DBNullCastClass.MakeGenericMethod(property.PropertyType));
                    else
                        il.Emit(OpCodes.Call, _DBNullUnbox.MakeGenericMethod(property.PropertyType.GetGenericArguments()[0]));

                    if (property.PropertyType == typeof(string))
                        il.Emit(OpCodes.Call, _InternString);

                    // call the property setter
                    il.Emit(OpCodes.Callvirt, property.GetSetMethod());
                }

                // return the result
                il.Emit(OpCodes.Ret);

                // create a function pointer to the method
                return (InstanceFactory<T>)method.CreateDelegate(typeof(InstanceFactory<T>));
            }

            /// <summary>
            /// Represents a DataTable instance that is usable as a IList(Of TResult) or IEnumerable(Of TResult) instance.
            /// </summary>
            public sealed class TableEnumerable : IList<T>
            {
                private DataTable table;

                private StringInterner strings = new StringInterner();

                /// <summary>
                /// Initalizes a new instance of type DataTableList(Of TResult).
                /// </summary>
                /// <param name="table">The table to use.</param>
                public TableEnumerable(DataTable table)
                {
                    this.table = table;
                }

                /// <summary>
                /// Gets the element at the specified index in the read-only list.
                /// </summary>
                /// <param name="index">
                ///     The zero-based index of the element to get.
                /// </param>
                /// <returns>The element at the specified index in the read-only list.</returns>
                public T this[int index]
                {
                    // Each indexer call builds a new object; two reads of the same index return
                    // different instances.
                    get { return DataTableExtensions.AdapterFactory<T>.Adapter(this.table.Rows[index], this.strings); }
                    set { throw new NotSupportedException(); }
                }

                public int Count
                {
                    get { return this.table.Rows.Count; }
                }

                public bool IsReadOnly
                {
                    get { return true; }
                }

                public void Insert(int index, T item)
                {
                    throw new NotSupportedException();
                }

                public void RemoveAt(int index)
                {
                    throw new NotSupportedException();
                }

                public void Add(T item)
                {
                    throw new NotSupportedException();
                }

                public void Clear()
                {
                    throw new NotSupportedException();
                }

                public bool Remove(T item)
                {
                    throw new NotSupportedException();
                }

                public int IndexOf(T item)
                {
                    // Returns the first row where every property matches, each read from the row as
                    // the adapter reads it; string comparison ignores case and DBNull is null.
                    if (item == null)
                        return -1;

                    PropertyInfo[] properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);

                    for (int i = 0; i < this.table.Rows.Count; i++)
                    {
                        T row = this[i];
                        bool equality = true;

                        foreach (PropertyInfo property in properties)
                        {
                            var db = property.GetValue(row, null);
                            var result = property.GetValue(item, null);

                            // if the property is a string, we'll do a case insensitive comparison
                            if (property.PropertyType == typeof(string))
                                equality = string.Equals(db as string, result as string, StringComparison.OrdinalIgnoreCase);
                            else
                                equality = object.Equals(AH.NullIf(db, DBNull.Value), result);

                            if (!equality)
                                break;
                        }

                        if (equality)
                            return i;
                    }

                    return -1;
                }

                public bool Contains(T item)
                {
                    return this.IndexOf(item) >= 0;
                }

                public void CopyTo(T[] array, int arrayIndex)
                {
                    // Throws if the array has fewer than Count slots after arrayIndex.
                    for (int i = 0; i < this.table.Rows.Count; i++)
                        array[arrayIndex + i] = DataTableExtensions.AdapterFactory<T>.Adapter(this.table.Rows[i], this.strings);
                }

                public IEnumerator<T> GetEnumerator()
                {
                    return new Enumerator(this);
                }

                IEnumerator IEnumerable.GetEnumerator()
                {
                    return this.GetEnumerator();
                }

                private sealed class Enumerator : IEnumerator<T>
                {
                    private TableEnumerable table;
                    private T current = null;
                    private int index = -1;
                    private DataRowCollection dataRows;

                    public Enumerator(TableEnumerable table)
                    {
                        this.table = table;
                        this.dataRows = table.table.Rows;
                    }

                    public T Current
                    {
                        get
                        {
                            // The row is materialised lazily and cached until the next MoveNext,
                            // so repeated Current reads return the same instance.
                            if (this.current == null)
                                this.current = DataTableExtensions.AdapterFactory<T>.Adapter(this.dataRows[this.index], this.table.strings);

                            return this.current;
                        }
                    }

                    object IEnumerator.Current
                    {
                        get { return this.Current; }
                    }

                    public void Dispose()
                    {
                    }

                    public bool MoveNext()
                    {
                        this.index++;
                        // Once past the end, index keeps increasing on further calls; Reset sets
                        // it back to -1.
                        if (this.index >= this.dataRows.Count)
                            return false;

                        this.current = null;
                        return true;
                    }

                    public void Reset()
                    {
                        this.index = -1;
                    }
                }
            }
        }
    }
}
