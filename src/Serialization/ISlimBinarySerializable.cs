namespace Privobex.Serialization;

/// <summary>
/// An object that writes itself to a stream; its type names the static method that reads it back
/// with <see cref="SlimDeserializeMethodAttribute"/>.
/// </summary>
public interface ISlimBinarySerializable
{
    void Serialize(Stream destination);
}
