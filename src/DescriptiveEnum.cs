/*
 * Wraps an enum value so it compares, converts and prints like the enum itself, while ToString and
 * Parse use the text from EnumTextAttribute. A static constructor reads TEnum's public static
 * fields once per enum type. It stores each attribute text in a table sorted by value, and all
 * instances share that table. ToString looks values up there and falls back to the enum's own
 * name. TryParse and Parse search the same table, so only fields that carry the attribute can be
 * parsed. Equality, ordering, hashing and IConvertible all defer to the wrapped value.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Privobex
{
    /// <summary>
    /// Wraps an enumeration value and exposes the friendly text
    /// defined for its fields by <see cref="EnumTextAttribute"/>.
    /// </summary>
    [CLSCompliant(false)]
    public struct DescriptiveEnum<TEnum> : IEquatable<DescriptiveEnum<TEnum>>, IComparable<DescriptiveEnum<TEnum>>, IConvertible
        where TEnum : struct, IComparable, IConvertible
    {
        private TEnum value;
        /// <summary>
        /// Filled only by the static constructor, and holds only fields that carry the attribute,
        /// keyed by their value.
        /// </summary>
        private static SortedList<TEnum, string> friendlyNames;

        public DescriptiveEnum(TEnum value)
        {
            this.value = value;
        }

        /// <summary>
        /// Runs once for each closed TEnum before first use; for a type that is not an enum it
        /// builds no table.
        /// </summary>
        static DescriptiveEnum()
        {
            if (!typeof(TEnum).IsEnum)
                return;

            // On an enum, the public static fields are exactly its members.
            var values = typeof(TEnum).GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);
            friendlyNames = new SortedList<TEnum, string>(values.Length);

            foreach (var v in values)
            {
                var att = v.GetCustomAttribute<EnumTextAttribute>();
                // A null Text is stored as an empty string. Members that share one value overwrite
                // each other through the indexer, so the field read last wins.
                if (att != null)
                    friendlyNames[(TEnum)v.GetValue(null)] = att.Text ?? string.Empty;
            }
        }

        public static bool operator ==(DescriptiveEnum<TEnum> value1, DescriptiveEnum<TEnum> value2)
        {
            return value1.Equals(value2);
        }
        public static bool operator !=(DescriptiveEnum<TEnum> value1, DescriptiveEnum<TEnum> value2)
        {
            return !value1.Equals(value2);
        }
        public static bool operator <(DescriptiveEnum<TEnum> value1, DescriptiveEnum<TEnum> value2)
        {
            return value1.CompareTo(value2) < 0;
        }
        public static bool operator <=(DescriptiveEnum<TEnum> value1, DescriptiveEnum<TEnum> value2)
        {
            return value1.CompareTo(value2) <= 0;
        }
        public static bool operator >(DescriptiveEnum<TEnum> value1, DescriptiveEnum<TEnum> value2)
        {
            return value1.CompareTo(value2) > 0;
        }
        public static bool operator >=(DescriptiveEnum<TEnum> value1, DescriptiveEnum<TEnum> value2)
        {
            return value1.CompareTo(value2) >= 0;
        }
        /// <summary>
        /// With both implicit conversions, TEnum and the wrapper can be used in place of each
        /// other; default(DescriptiveEnum&lt;TEnum&gt;) wraps the zero value.
        /// </summary>
        public static implicit operator TEnum(DescriptiveEnum<TEnum> value)
        {
            return value.value;
        }
        public static implicit operator DescriptiveEnum<TEnum>(TEnum value)
        {
            return new DescriptiveEnum<TEnum>(value);
        }
        /// <summary>
        /// Friendly text is tried before member names, and both passes run in ascending value
        /// order, so among several matches the lowest value wins. For example, with enum C {
        /// [EnumText("Dark red")] Red = 1, Blue = 2 }, both "Dark red" and "Red" give Red, while
        /// "Blue" gives null because Blue has no attribute.
        /// </summary>
        public static DescriptiveEnum<TEnum>? TryParse(string s, StringComparison comparison)
        {
            if (s == null) throw new ArgumentNullException("s");

            foreach (var fe in friendlyNames)
            {
                if (string.Equals(fe.Value, s, comparison))
                    return fe.Key;
            }
            // Names are compared only for keys in the table, not for every enum member.
            foreach (var fe in friendlyNames)
            {
                if (string.Equals(fe.Key.ToString(), s, comparison))
                    return fe.Key;
            }
            return null;
        }
        public static DescriptiveEnum<TEnum>? TryParse(string s)
        {
            return TryParse(s, StringComparison.Ordinal);
        }
        public static DescriptiveEnum<TEnum> Parse(string s, StringComparison comparison)
        {
            if (s == null) throw new ArgumentNullException("s");

            var value = TryParse(s, comparison);
            // TryParse marks no match with null rather than an exception; here it becomes an
            // ArgumentException.
            if (value == null)
                throw new ArgumentException("Input string was in an invalid format.");
            return value.Value;
        }
        public static DescriptiveEnum<TEnum> Parse(string s)
        {
            return Parse(s, StringComparison.Ordinal);
        }

        /// <summary>
        /// Using the enum above, Red prints "Dark red" and Blue prints "Blue".
        /// </summary>
        public override string ToString()
        {
            string value;
            if (friendlyNames.TryGetValue(this.value, out value))
                return value;

            // Enum.ToString gives the member name, or the number for an undefined value.
            return this.value.ToString();
        }
        public override int GetHashCode()
        {
            return this.value.GetHashCode();
        }
        public override bool Equals(object obj)
        {
            return (obj is DescriptiveEnum<TEnum>) && this.Equals((DescriptiveEnum<TEnum>)obj);
        }
        /// <summary>
        /// Compares only the wrapped values, so equality agrees with GetHashCode.
        /// </summary>
        public bool Equals(DescriptiveEnum<TEnum> other)
        {
            return this.value.Equals(other.value);
        }
        /// <summary>
        /// Follows the enum's own comparison, which orders by numeric value.
        /// </summary>
        public int CompareTo(DescriptiveEnum<TEnum> other)
        {
            return this.value.CompareTo(other.value);
        }

        string IConvertible.ToString(IFormatProvider provider)
        {
            return this.ToString();
        }
        /// <summary>
        /// Converting to string yields the friendly text, not the member name, and converting to
        /// TEnum yields the raw value; every other type goes to the enum's own IConvertible.
        /// </summary>
        object IConvertible.ToType(Type conversionType, IFormatProvider provider)
        {
            if (conversionType == typeof(string))
                return this.ToString();
            else if (conversionType == typeof(TEnum))
                return this.value;
            else
                return this.value.ToType(conversionType, provider);
        }
        /// <summary>
        /// For an enum this reports the type code of its underlying integer type.
        /// </summary>
        TypeCode IConvertible.GetTypeCode()
        {
            return this.value.GetTypeCode();
        }
        /// <summary>
        /// Each conversion from here on forwards to the wrapped enum, so its results and exceptions
        /// are the enum's.
        /// </summary>
        bool IConvertible.ToBoolean(IFormatProvider provider)
        {
            return this.value.ToBoolean(provider);
        }
        byte IConvertible.ToByte(IFormatProvider provider)
        {
            return this.value.ToByte(provider);
        }
        char IConvertible.ToChar(IFormatProvider provider)
        {
            return this.value.ToChar(provider);
        }
        DateTime IConvertible.ToDateTime(IFormatProvider provider)
        {
            return this.value.ToDateTime(provider);
        }
        decimal IConvertible.ToDecimal(IFormatProvider provider)
        {
            return this.value.ToDecimal(provider);
        }
        double IConvertible.ToDouble(IFormatProvider provider)
        {
            return this.value.ToDouble(provider);
        }
        short IConvertible.ToInt16(IFormatProvider provider)
        {
            return this.value.ToInt16(provider);
        }
        int IConvertible.ToInt32(IFormatProvider provider)
        {
            return this.value.ToInt32(provider);
        }
        long IConvertible.ToInt64(IFormatProvider provider)
        {
            return this.value.ToInt64(provider);
        }
        sbyte IConvertible.ToSByte(IFormatProvider provider)
        {
            return this.value.ToSByte(provider);
        }
        float IConvertible.ToSingle(IFormatProvider provider)
        {
            return this.value.ToSingle(provider);
        }
        ushort IConvertible.ToUInt16(IFormatProvider provider)
        {
            return this.value.ToUInt16(provider);
        }
        uint IConvertible.ToUInt32(IFormatProvider provider)
        {
            return this.value.ToUInt32(provider);
        }
        ulong IConvertible.ToUInt64(IFormatProvider provider)
        {
            return this.value.ToUInt64(provider);
        }
    }
}
