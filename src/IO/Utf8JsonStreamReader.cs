using System.Buffers;
using System.Collections.Frozen;
using System.Diagnostics.CodeAnalysis;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Unicode;

namespace Privobex.IO;

/// <summary>
/// A JSON reader that allows synchronous reads from a System.IO Stream.
/// </summary>
public ref struct Utf8JsonStreamReader
{
    private static readonly FrozenDictionary<byte, byte> SimpleEscapes = new Dictionary<byte, byte>
    {
        [(byte)'"'] = (byte)'"',
        [(byte)'\\'] = (byte)'\\',
        [(byte)'/'] = (byte)'/',
        [(byte)'b'] = (byte)'\b',
        [(byte)'f'] = (byte)'\f',
        [(byte)'n'] = (byte)'\n',
        [(byte)'r'] = (byte)'\r',
        [(byte)'t'] = (byte)'\t'
    }.ToFrozenDictionary();

    private readonly Stream stream;
    private byte[]? buffer;
    private int bufferOffset;
    private int bufferLength;
    private Utf8JsonReader reader;
    // The reader as it was before its current token, so that ParseValue can go back to the start
    // of an object or array that is not yet whole in the buffer.
    private Utf8JsonReader readerBeforeToken;

    public Utf8JsonStreamReader(Stream stream)
    {
        this.bufferOffset = 0;
        // The pooled array may be larger than 4096; every read and slice is bounded by
        // bufferLength, never by the array length.
        this.buffer = ArrayPool<byte>.Shared.Rent(4096);
        this.stream = stream;
        this.bufferLength = this.stream.Read(this.buffer);
        // An empty first read means an empty stream, so the reader is told this is the final block
        // and reports end of input at once.
        this.reader = new Utf8JsonReader(this.buffer.AsSpan(0, this.bufferLength), isFinalBlock: this.bufferLength == 0, default);
    }

    /// <summary>
    /// Gets the type of the current JSON token.
    /// </summary>
    public readonly JsonTokenType TokenType => this.reader.TokenType;

    /// <summary>
    /// Gets the current reader depth within the total JSON payload.
    /// </summary>
    public readonly int CurrentDepth => this.reader.CurrentDepth;

    private static ReadOnlySpan<byte> NullToken => "null"u8;

    /// <summary>
    /// Compares the unescaped value of the JSON string to the specified UTF-8 encoded bytes.
    /// </summary>
    /// <param name="utf8Text">The UTF-8 encoded text to compare against.</param>
    /// <returns>True if the unescaped JSON string matches the specified value.</returns>
    public readonly bool ValueTextEquals(ReadOnlySpan<byte> utf8Text) => this.reader.ValueTextEquals(utf8Text);

    /// <summary>
    /// Reads the current JSON token value as a string.
    /// </summary>
    /// <returns>The current JSON token value as a string.</returns>
    public readonly string? GetString() => this.reader.GetString();

    /// <summary>
    /// Reads the current JSON token value as a 32-bit integer.
    /// </summary>
    /// <returns>The current JSON token value as a 32-bit integer.</returns>
    public readonly int GetInt32() => this.reader.GetInt32();

    /// <summary>
    /// Reads the current JSON token value as a 64-bit integer.
    /// </summary>
    /// <returns>The current JSON token value as a 64-bit integer.</returns>
    public readonly long GetInt64() => this.reader.GetInt64();

    /// <summary>
    /// Reads the current JSON token value from base64 and writes the decoded value to bytes.
    /// </summary>
    public readonly byte[]? GetBytesFromBase64() => this.reader.GetBytesFromBase64();

    /// <summary>
    /// Reads the current JSON token value as a boolean.
    /// </summary>
    /// <returns>The current JSON token value as a boolean.</returns>
    public readonly bool GetBoolean() => this.reader.GetBoolean();

    /// <summary>
    /// Reads the current JSON token value as a <see cref="DateTime"/>.
    /// </summary>
    /// <returns>The current JSON token value as a <see cref="DateTime"/>.</returns>
    public readonly DateTime GetDateTime() => this.reader.GetDateTime();

    /// <summary>
    /// Reads the current JSON token value as a <see cref="decimal"/>.
    /// </summary>
    /// <returns>The current JSON token value as a <see cref="decimal"/>.</returns>
    public readonly decimal GetDecimal() => this.reader.GetDecimal();

    public bool Read()
    {
        // Utf8JsonReader returns false when the current window ends mid-token; refill and retry
        // until a token completes or the stream is exhausted.
        this.readerBeforeToken = this.reader;
        while (!this.reader.Read())
        {
            if (!this.ReadMoreData())
                return false;
            this.readerBeforeToken = this.reader;
        }

        return true;
    }
    public void ReadAndEnsureType(JsonTokenType tokenType)
    {
        if (!this.Read())
            throwEoF(tokenType);

        this.EnsureType(tokenType);

        [DoesNotReturn]
        static void throwEoF(JsonTokenType expectedTokenType) => throw new JsonException($"Unexpected end of input stream. Expected: {expectedTokenType}");
    }
    public void ReadAndEnsure()
    {
        if (!this.Read())
            throwEoF();

        [DoesNotReturn]
        static void throwEoF() => throw new JsonException("Unexpected end of input stream.");
    }

    public readonly void EnsureType(JsonTokenType tokenType)
    {
        if (this.TokenType != tokenType)
            throwUnexpected(tokenType, this.TokenType);

        [DoesNotReturn]
        static void throwUnexpected(JsonTokenType expectedTokenType, JsonTokenType actualTokenType) => throw new JsonException($"Unexpected token: {actualTokenType}. Expected: {expectedTokenType}");
    }

    public JsonElement ParseValue()
    {
        JsonElement? value;
        // TryParseValue fails while the value is still incomplete in the buffer; then more is read,
        // and an object or array is read again from its first token, whose bytes the reader going
        // back keeps in the buffer. On end of stream the loop stops and a default JsonElement
        // comes back.
        while (!JsonElement.TryParseValue(ref this.reader, out value))
        {
            bool fromFirstToken = this.reader.TokenType is JsonTokenType.StartObject or JsonTokenType.StartArray;
            if (fromFirstToken)
                this.reader = this.readerBeforeToken;
            if (!this.ReadMoreData())
                break;
            if (fromFirstToken)
                this.Read();
        }

        return value.GetValueOrDefault();
    }

    public void ReadChunkedStringValue(IBufferWriter<byte> writer, CancellationToken cancellationToken = default)
    {
        // https://datatracker.ietf.org/doc/html/rfc8259#section-7
        static uint hexDigit(byte value)
        {
            if (char.IsBetween((char)value, '0', '9'))
                return (value - (uint)'0');

            if (char.IsBetween((char)value, 'a', 'f'))
                return value - (uint)'a' + 10u;

            if (char.IsBetween((char)value, 'A', 'F'))
                return value - (uint)'A' + 10u;

            throw new InvalidDataException("Expected 4 hex digits after \\u escape character.");
        }
        static void throwIfNot(char expected, byte value)
        {
            if (expected != value)
                throw new InvalidDataException($"Invalid character in JSON: {(char)value} (expected {expected})");
        }

        // Accepts being positioned on the property name so callers can pass either it or the
        // value.
        if (this.reader.TokenType == JsonTokenType.PropertyName)
            this.reader.Read();

        // non-chunked; copy the whole string to the buffer
        if (this.reader.TokenType == JsonTokenType.String)
        {
            // A complete string token fits in the current buffer, so it is unescaped in one
            // CopyString call; the unescaped form is never longer than ValueSpan.
            var bufferSpan = writer.GetSpan(this.reader.ValueSpan.Length);
            writer.Advance(this.reader.CopyString(bufferSpan));
            return;
        }

        // skip past property, whitespace and leading `"`
        this.bufferOffset += (int)this.reader.BytesConsumed;
        byte c;
        while (char.IsWhiteSpace((char)(c = this.NextByte()))) { }
        throwIfNot('"', c);

        var chunkSpan = writer.GetSpan();
        int written = 0;
        // One escape, or two for a surrogate pair, encodes to at most 6 UTF-8 bytes.
        Span<byte> utf8TempBuffer = stackalloc byte[6];
        while ((c = this.NextByte()) != '"')
        {
            // Flush a full span and ask for a new one before every write, so a long string streams
            // out in pieces.
            if (written >= chunkSpan.Length)
            {
                writer.Advance(written);
                chunkSpan = writer.GetSpan();
                written = 0;
            }

            if (c == (byte)'\\')
            {
                // escape
                c = this.NextByte();

                if (SimpleEscapes.TryGetValue(c, out byte simpleEscaped))
                {
                    c = simpleEscaped;
                }
                else
                {
                    throwIfNot('u', c);

                    uint charCodeHighest = hexDigit(this.NextByte());
                    uint charCodeHigh = hexDigit(this.NextByte());
                    uint charCodeLow = hexDigit(this.NextByte());
                    uint charCodeLowest = hexDigit(this.NextByte());

                    // lets recompose to UTF-8 for writing
                    uint charCode = (charCodeHighest << 12) | (charCodeHigh << 8) | (charCodeLow << 4) | charCodeLowest;
                    // Code units up to 127 are single-byte UTF-8 and are written directly.
                    if (charCode <= 127)
                    {
                        c = (byte)charCode;
                    }
                    else
                    {
                        Span<char> utf16 = [(char)charCode, default];
                        int utf16Length = 1;
                        // A high surrogate is converted together with the low surrogate escape
                        // that follows it.
                        if (char.IsHighSurrogate(utf16[0]))
                        {
                            throwIfNot('\\', this.NextByte());
                            throwIfNot('u', this.NextByte());
                            utf16[utf16Length++] = (char)((hexDigit(this.NextByte()) << 12) | (hexDigit(this.NextByte()) << 8) | (hexDigit(this.NextByte()) << 4) | hexDigit(this.NextByte()));
                        }

                        Utf8.FromUtf16(utf16[..utf16Length], utf8TempBuffer, out _, out int tempWritten);
                        for (int i = 0; i < tempWritten; i++)
                        {
                            if (written >= chunkSpan.Length)
                            {
                                writer.Advance(written);
                                chunkSpan = writer.GetSpan();
                                written = 0;
                            }

                            chunkSpan[written++] = utf8TempBuffer[i];
                        }

                        continue;
                    }
                }
            }

            chunkSpan[written++] = c;
        }

        writer.Advance(written);

        // we can't access current state until we .Read(), so do that with a "null" state
        var nullStateReader = new Utf8JsonReader(NullToken, isFinalBlock: false, this.reader.CurrentState);
        nullStateReader.Read();

        // refill the buffer if all of it has been consumed
        if (this.bufferOffset >= this.bufferLength)
        {
            this.bufferLength = stream.Read(this.buffer);
            this.bufferOffset = 0;
        }

        // set the reader state to the new position, no whitespace before next token
        this.reader = new Utf8JsonReader(this.buffer.AsSpan().Slice(this.bufferOffset, this.bufferLength - this.bufferOffset), isFinalBlock: false, nullStateReader.CurrentState);
    }

    public void Skip()
    {
        if (this.TokenType == JsonTokenType.PropertyName)
            this.Read();

        // Objects are skipped until depth returns to where the StartObject sat, consuming the
        // matching EndObject.
        if (this.TokenType == JsonTokenType.StartObject)
        {
            var depth = this.CurrentDepth;
            do
            {
                if (!this.Read())
                    break;
            }
            while (this.CurrentDepth > depth);
        }
        else if (this.TokenType == JsonTokenType.StartArray)
        {
            var depth = this.CurrentDepth;
            // Arrays stop when depth returns to where the StartArray sat, leaving the reader on the
            // matching EndArray.
            while (this.Read() && this.CurrentDepth > depth) { }
        }
    }

    private byte NextByte()
    {
        // Buffered bytes are used first; once they run out, bytes come from the stream one at a
        // time without touching the buffer.
        if (this.bufferOffset < this.bufferLength)
            return this.buffer![this.bufferOffset++];

        var b = this.stream.ReadByte();
        return b < 0 ? throwEndOfStreamException() : (byte)b;

        static byte throwEndOfStreamException() => throw new EndOfStreamException();
    }

    public void Dispose()
    {
        // Once disposed, any further read dereferences a null buffer.
        ArrayPool<byte>.Shared.Return(this.buffer!, clearArray: false);
        this.buffer = null!;
    }

    // returns true if additional data is available in the stream
    private bool ReadMoreData()
    {
        // BytesConsumed is relative to the reader's current span, which starts at bufferOffset
        // after a chunked string read and at buffer index 0 otherwise.
        var bytesConsumed = this.bufferOffset + this.reader.BytesConsumed;
        if (bytesConsumed > 0)
        {
            // shift unconsumed data to the start of the buffer; we're about to append new data
            var consumed = (int)bytesConsumed;
            var unconsumed = this.bufferLength - consumed;
            if (unconsumed > 0)
                this.buffer.AsSpan(consumed, unconsumed).CopyTo(this.buffer);

            this.bufferOffset = 0;
            this.bufferLength = unconsumed;
        }

        // A full buffer with no consumed bytes means one token is larger than the buffer; doubling
        // lets it fit eventually.
        if (this.bufferLength >= this.buffer!.Length)
        {
            // grow the buffer
            var expanded = ArrayPool<byte>.Shared.Rent(this.buffer.Length * 2);
            this.buffer.AsSpan(0, this.bufferLength).CopyTo(expanded);
            ArrayPool<byte>.Shared.Return(this.buffer, clearArray: false);
            this.buffer = expanded;
        }


        int readAmount = this.stream.Read(this.buffer.AsSpan(this.bufferLength));
        if (readAmount == 0)
            return false;

        this.bufferLength += readAmount;

        // The reader is rebuilt over all buffered bytes and carries its state forward;
        // isFinalBlock stays false, so end of data is reported through readAmount == 0 instead.
        this.reader = new Utf8JsonReader(this.buffer.AsSpan(0, this.bufferLength), isFinalBlock: false, this.reader.CurrentState);
        return true;
    }
}
