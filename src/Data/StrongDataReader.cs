using System.Collections.Concurrent;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Privobex.Data;

/// <summary>
/// Reads the rows of a stored procedure result into typed objects. Columns are matched by name
/// (case-insensitive) to a constructor parameter or a writable property (whose
/// <see cref="AmbientValueAttribute"/> may name the column), and each column is read once, in
/// ordinal order, so sequential-access readers work. Every row read is counted on the result, and
/// a failure is recorded on it, for the query statistics.
/// </summary>
public static class StrongDataReader
{
    private static readonly ConcurrentDictionary<Type, Func<IGenericDbReader, int, object?>> getters = new();

    /// <summary>
    /// Runs <paramref name="execute"/> when enumeration starts, reads every row of the first
    /// result set, and disposes the result when enumeration ends.
    /// </summary>
    public static IEnumerable<TRow> Read<TRow>(Func<IDbDataResult> execute) where TRow : class
    {
        ArgumentNullException.ThrowIfNull(execute);
        using var result = execute();
        foreach (var row in Read<TRow>(result))
            yield return row;
    }
    /// <summary>
    /// Reads the rows of the current result set without disposing the result.
    /// </summary>
    public static IEnumerable<TRow> Read<TRow>(IDbDataResult result) where TRow : class
    {
        ArgumentNullException.ThrowIfNull(result);
        var plan = Guard(result, () => new RowPlan(typeof(TRow), result.Reader));
        while (Guard(result, result.Reader.Read))
            yield return Guard(result, () => (TRow)plan.Create(result));
    }
    public static async Task<TRow?> ReadOneAsync<TRow>(IDbDataResult result) where TRow : class
    {
        ArgumentNullException.ThrowIfNull(result);
        try
        {
            var plan = new RowPlan(typeof(TRow), result.Reader);
            return await result.Reader.ReadAsync().ConfigureAwait(false) ? (TRow)plan.Create(result) : null;
        }
        catch (Exception ex)
        {
            result.SetError(ex);
            throw;
        }
    }
    public static async Task<IList<TRow>> ReadAllAsync<TRow>(IDbDataResult result) where TRow : class
    {
        var rows = new List<TRow>();
        await foreach (var row in EnumerateAllAsync<TRow>(result).ConfigureAwait(false))
            rows.Add(row);
        return rows;
    }
    public static async IAsyncEnumerable<TRow> EnumerateAllAsync<TRow>(IDbDataResult result, [EnumeratorCancellation] CancellationToken cancellationToken = default) where TRow : class
    {
        ArgumentNullException.ThrowIfNull(result);
        var plan = Guard(result, () => new RowPlan(typeof(TRow), result.Reader));
        while (true)
        {
            TRow row;
            try
            {
                if (!await result.Reader.ReadAsync(cancellationToken).ConfigureAwait(false))
                    yield break;
                row = (TRow)plan.Create(result);
            }
            catch (Exception ex)
            {
                result.SetError(ex);
                throw;
            }
            yield return row;
        }
    }

    private static T Guard<T>(IDbDataResult result, Func<T> action)
    {
        try
        {
            return action();
        }
        catch (Exception ex)
        {
            result.SetError(ex);
            throw;
        }
    }

    private static Func<IGenericDbReader, int, object?> GetGetter(Type type)
    {
        return getters.GetOrAdd(type, static t =>
        {
            if (t == typeof(string))
                return static (r, i) => r.GetString(i);
            if (t == typeof(DateTime))
                return static (r, i) => r.GetDateTime(i);
            if (t == typeof(YNIndicator))
                return static (r, i) => r.GetYNIndicator(i);
            if (t == typeof(byte[]))
                return static (r, i) => r.GetBytes(i);
            if (t.IsEnum)
                return (r, i) => Enum.ToObject(t, r.GetObject(i));
            var kind = t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Persisted<>) ? typeof(PersistedGetter<>) : typeof(ValueGetter<>);
            var arg = kind == typeof(PersistedGetter<>) ? t.GetGenericArguments()[0] : t;
            return (Func<IGenericDbReader, int, object?>)kind.MakeGenericType(arg).GetField("Get")!.GetValue(null)!;
        });
    }

    private static class ValueGetter<T>
    {
        public static readonly Func<IGenericDbReader, int, object?> Get = static (r, i) => r.GetFieldValue<T>(i);
    }
    private static class PersistedGetter<T>
    {
        public static readonly Func<IGenericDbReader, int, object?> Get = static (r, i) => r.GetPersisted<T>(i);
    }

    /// <summary>
    /// How the columns of one result set fill one row type.
    /// </summary>
    private sealed class RowPlan
    {
        private readonly ConstructorInfo constructor;
        private readonly ParameterInfo[] parameters;
        private readonly Column[] columns;

        public RowPlan(Type rowType, IGenericDbReader reader)
        {
            this.constructor = rowType.GetConstructor(Type.EmptyTypes)
                ?? rowType.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault()
                ?? throw new InvalidOperationException(rowType.Name + " has no public constructor.");
            this.parameters = this.constructor.GetParameters();

            var properties = rowType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanWrite && p.GetIndexParameters().Length == 0)
                .ToLookup(p => p.GetCustomAttribute<AmbientValueAttribute>()?.Value?.ToString() ?? p.Name, StringComparer.OrdinalIgnoreCase);

            var columns = new List<Column>();
            for (int i = 0; i < reader.FieldCount; i++)
            {
                var name = reader.GetName(i);
                var parameterIndex = Array.FindIndex(this.parameters, p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
                var property = parameterIndex < 0 ? properties[name].FirstOrDefault() : null;
                var type = parameterIndex >= 0 ? this.parameters[parameterIndex].ParameterType : property?.PropertyType;
                if (type is null)
                    continue;

                var underlying = Nullable.GetUnderlyingType(type);
                columns.Add(new Column(i, name, parameterIndex, property, GetGetter(underlying ?? type), !type.IsValueType || underlying != null));
            }
            this.columns = [.. columns];
        }

        public object Create(IDbDataResult result)
        {
            var reader = result.Reader;
            var args = Array.ConvertAll(this.parameters, p => p.HasDefaultValue ? p.DefaultValue : p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null);
            var values = new object?[this.columns.Length];
            for (int c = 0; c < this.columns.Length; c++)
            {
                var column = this.columns[c];
                if (reader.IsNull(column.Ordinal))
                {
                    if (!column.Nullable)
                        throw new InvalidCastException($"Column {column.Name} is NULL, but its target type is not nullable.");
                    values[c] = null;
                }
                else
                {
                    values[c] = column.Read(reader, column.Ordinal);
                }

                if (column.ParameterIndex >= 0)
                    args[column.ParameterIndex] = values[c];
            }

            var row = this.constructor.Invoke(args);
            for (int c = 0; c < this.columns.Length; c++)
                this.columns[c].Property?.SetValue(row, values[c]);

            result.IncrementRowCount();
            return row;
        }

        private sealed record Column(int Ordinal, string Name, int ParameterIndex, PropertyInfo? Property, Func<IGenericDbReader, int, object?> Read, bool Nullable);
    }
}
