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
        using var writer = new BinaryWriter(destination, TalroVel.UTF8Encoding, leaveOpen: true);
        WriteLength(writer, length);
    }
    public static void WriteLength(BinaryWriter writer, int length)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(length);
        writer.Write7BitEncodedInt(length);
    }

    /// <summary>
    /// Reads a length written by <see cref="WriteLength(Stream, int)"/>.
    /// </summary>
    public static int ReadLength(Stream source)
    {
        using var reader = new BinaryReader(source, TalroVel.UTF8Encoding, leaveOpen: true);
        return ReadLength(reader);
    }
    public static int ReadLength(BinaryReader reader)
    {
        var length = reader.Read7BitEncodedInt();
        return length >= 0 ? length : throw new InvalidDataException("Invalid length.");
    }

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
