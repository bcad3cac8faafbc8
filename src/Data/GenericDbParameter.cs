/*
 * Provider-neutral description of one command parameter, which a context later turns into a
 * provider parameter. The scalar constructor carries type, size and direction. The table
 * constructor marks the value as structured input and leaves DbType and Size at their defaults.
 */
#nullable enable
using System.Collections;
using System.Data;

namespace Privobex.Data
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public sealed class GenericDbParameter
    {
        public GenericDbParameter(string name, DbType type, int size, ParameterDirection direction, object? value)
        {
            this.Name = name;
            this.DbType = type;
            this.Size = size;
            this.Direction = direction;
            this.Value = value;
        }
        public GenericDbParameter(string name, IEnumerable tableValue)
        {
            this.Name = name;
            this.Direction = ParameterDirection.Input;
            this.Value = tableValue;
            this.Structured = true;
        }

        public string Name { get; }
        public DbType DbType { get; }
        public int Size { get; }
        public ParameterDirection Direction { get; }
        /// <summary>
        /// Settable so that output and input-output values can be copied back onto the same
        /// instance after execution.
        /// </summary>
        public object? Value { get; set; }
        public bool Structured { get; }
    }
}
