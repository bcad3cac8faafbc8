using System.Reflection;

namespace Privobex.Serialization;

/// <summary>
/// Reads and writes <see cref="ISlimBinarySerializable"/> objects and the lengths inside them.
/// </summary>
public static class SlimBinaryFormatter
{
    /// <summary>
    /// Writes a non-negative length as a 7-bit encoded integer.
    /// </summary>
    public static void WriteLength(Stream destination, int length)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(length);
        var value = (uint)length;
        while (value >= 0x80)
        {
            destination.WriteByte((byte)(value | 0x80));
            value >>= 7;
        }
        destination.WriteByte((byte)value);
    }
    public static void WriteLength(BinaryWriter writer, int length) => writer.Write7BitEncodedInt(length);

    /// <summary>
    /// Reads a length written by <see cref="WriteLength(Stream, int)"/>.
    /// </summary>
    public static int ReadLength(Stream source)
    {
        int result = 0;
        for (int shift = 0; shift < 35; shift += 7)
        {
            int b = source.ReadByte();
            if (b < 0)
                throw new EndOfStreamException();
            result |= (b & 0x7F) << shift;
            if ((b & 0x80) == 0)
                return result >= 0 ? result : throw new InvalidDataException("Invalid length.");
        }
        throw new InvalidDataException("Invalid length.");
    }
    public static int ReadLength(BinaryReader reader) => reader.Read7BitEncodedInt();

    /// <summary>
    /// Reads an object of type <typeparamref name="T"/> with the static method its
    /// <see cref="SlimDeserializeMethodAttribute"/> names.
    /// </summary>
    public static T Deserialize<T>(Stream source) where T : ISlimBinarySerializable
    {
        var name = typeof(T).GetCustomAttribute<SlimDeserializeMethodAttribute>()?.MethodName
            ?? throw new InvalidOperationException(typeof(T).Name + " has no SlimDeserializeMethodAttribute.");
        var method = typeof(T).GetMethod(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, [typeof(Stream)])
            ?? throw new InvalidOperationException($"{typeof(T).Name}.{name}(Stream) was not found.");
        return (T)method.Invoke(null, [source])!;
    }
}
