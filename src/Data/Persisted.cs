#nullable enable
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Xml;
using Privobex.Serialization;

namespace Privobex.Data;

#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member

/// <summary>
/// Provides methods to read persisted objects from a database.
/// </summary>
public readonly struct Persisted<TObj>
{
    /// <summary>
    /// When isValid is false, value holds the default and must not be exposed; Value and WriteToXml
    /// throw instead.
    /// </summary>
    private readonly TObj value;
    private readonly bool isValid;

    public Persisted(TObj obj)
    {
        this.ErrorMessage = null;
        this.value = obj;
        this.isValid = true;
    }
    /// <summary>
    /// Leaves value at its default and isValid false, making the instance invalid.
    /// </summary>
    private Persisted(string errorMessage)
    {
        this.ErrorMessage = errorMessage;
    }

    /// <summary>
    /// A default-constructed instance is invalid, while this conversion always produces a valid
    /// one, even from a null object.
    /// </summary>
    public static implicit operator Persisted<TObj>(TObj obj) => new(obj);
    public static explicit operator TObj(Persisted<TObj> persisted) => persisted.Value;

    public TObj Value
    {
        get
        {
            if (!this.IsValid)
                this.ThrowInvalidDataException();

            return this.value;
        }
    }
    [MemberNotNullWhen(true, nameof(value))]
    public bool IsValid => this.isValid;
    public string? ErrorMessage { get; }

    /// <summary>
    /// Never throws for bad content: any deserialization failure becomes an invalid instance
    /// carrying the exception message. A null reader still throws.
    /// </summary>
    public static Persisted<TObj> Read(XmlReader reader)
    {
        ArgumentNullException.ThrowIfNull(reader);

        try
        {
            // Stored version is ignored, so older serialized data is read with the current type
            // shape.
            return Persistence.DeserializeFromPersistedObjectXml<TObj>(reader, ignoreVersion: true);
        }
        catch (Exception ex)
        {
            return new Persisted<TObj>(ex.Message);
        }
    }
    public string WriteToXml()
    {
        if (!this.IsValid)
            this.ThrowInvalidDataException();

        return Persistence.SerializeToPersistedObjectXml(this.value);
    }
    public override string ToString() => this.IsValid ? this.Value?.ToString() ?? string.Empty : "<invalid>";

    [DoesNotReturn]
    private void ThrowInvalidDataException() => throw new InvalidDataException(this.ErrorMessage ?? "Unable to read persisted object.");
}
