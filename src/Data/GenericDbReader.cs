/*
 * Wraps a DbDataReader behind IGenericDbReader, forwarding most calls to it while subclasses
 * override the value readers for provider differences. Byte and char scratch arrays are rented
 * lazily from the shared ArrayPool, reused across calls on one instance, and grown on demand;
 * GetString assembles its result in the char array. Synchronous or asynchronous disposal returns
 * those arrays to the pool once and closes or disposes the wrapped reader, so the instance must
 * not be used afterwards.
 */
#nullable enable
using System;
using System.Buffers;
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;

namespace Privobex.Data;

public abstract class GenericDbReader<TReader> : IGenericDbReader
    where TReader : DbDataReader
{
    /// <summary>
    /// Pooled scratch arrays owned by this instance; each is null until first requested and again
    /// after release.
    /// </summary>
    private byte[]? byteBuffer;
    private char[]? charBuffer;
    private bool disposed;

    /// <summary>
    /// Interned one-letter strings for A to Z, indexed by the letter minus 'A'.
    /// </summary>
    private static readonly string[] UppercaseLetters = GetLetters('A');

    protected GenericDbReader(TReader reader) => this.Reader = reader;

    /// <summary>
    /// Gets the <see cref="DbDataReader"/> that backs this instance.
    /// </summary>
    protected TReader Reader { get; }
    public int FieldCount => this.Reader.FieldCount;
    /// <summary>
    /// Gets a value indicating whether to skip processing the current result set.
    /// </summary>
    public virtual bool SkipResultSet => false;

    public virtual byte[] GetBytes(int ordinal) => (byte[])this.Reader.GetValue(ordinal);
    public Type GetFieldType(int ordinal) => this.Reader.GetFieldType(ordinal);
    public virtual TValue GetFieldValue<TValue>(int ordinal) => this.Reader.GetFieldValue<TValue>(ordinal);

    public abstract YNIndicator GetYNIndicator(int ordinal);
    public virtual DateTime GetDateTime(int ordinal) => this.Reader.GetFieldValue<DateTime>(ordinal);
    public virtual Persisted<T> GetPersisted<T>(int ordinal)
    {
        // Deserialization failures come back as an invalid Persisted value instead of an
        // exception, because Persisted.Read catches them.
        using var stream = this.Reader.GetStream(ordinal);
        using var reader = XmlReader.Create(stream);
        return Persisted<T>.Read(reader);
    }
    public string GetName(int ordinal) => this.Reader.GetName(ordinal);
    public object GetObject(int ordinal) => this.Reader.GetValue(ordinal);
    public int GetOrdinal(string name) => this.Reader.GetOrdinal(name);
    public virtual Stream GetStream(int ordinal) => this.Reader.GetStream(ordinal);

    public string GetString(int ordinal)
    {
        // a small cache of all uppercase single letters, this is useful for some databases that use
        // 'A' and 'N' as indicators, but might still be returned as strings, which is wasteful for memory

        var buffer = this.GetCharBuffer(32);
        // offset is both the column position to read from and the buffer position to write to, so
        // each chunk continues where the previous one stopped.
        int read,
            offset = 0;
        while ((read = (int)this.Reader.GetChars(ordinal, offset, buffer, offset, buffer.Length - offset)) > 0)
        {
            offset += read;
            // A full buffer is replaced by one at least twice as long, with the chars already read
            // copied over; with a 32-char buffer a 40-char value reads 32, grows to 64, reads 8,
            // then reads 0 and stops.
            if (offset >= buffer.Length)
                buffer = EnsureBufferInternal(ref this.charBuffer, buffer.Length * 2, copy: true);
        }

        if (offset == 0)
            return string.Empty;

        // A single uppercase letter returns the cached interned string instead of allocating a new
        // one; for example 'N' maps to index 13.
        if (offset == 1 && buffer[0] is >= 'A' and <= 'Z')
            return UppercaseLetters[buffer[0] - 'A'];

        return new string(buffer, 0, offset);
    }

    public bool IsNull(int ordinal) => this.Reader.IsDBNull(ordinal);
    public Task<bool> IsNullAsync(int ordinal) => this.Reader.IsDBNullAsync(ordinal);

    public bool NextResult() => this.Reader.NextResult();
    public Task<bool> NextResultAsync() => this.Reader.NextResultAsync();

    public bool Read() => this.Reader.Read();
    public Task<bool> ReadAsync(CancellationToken cancellationToken = default) => this.Reader.ReadAsync(cancellationToken);

    public void Dispose()
    {
        GC.SuppressFinalize(this);
        this.Dispose(true);
    }
    public virtual async ValueTask DisposeAsync()
    {
        // The flag stops a second disposal from returning the same arrays to the pool twice or
        // disposing the reader again.
        if (!this.disposed)
        {
            GC.SuppressFinalize(this);
            this.ReleaseBuffers();
            await this.Reader.DisposeAsync().ConfigureAwait(false);
            this.disposed = true;
        }
    }
    protected virtual void Dispose(bool disposing)
    {
        if (!this.disposed)
        {
            // Buffers are released and the reader closed only on explicit disposal; otherwise the
            // instance is just marked disposed.
            if (disposing)
            {
                this.Reader.Close();
                this.ReleaseBuffers();
            }

            this.disposed = true;
        }
    }

    protected byte[] GetByteBuffer(int minimumLength) => EnsureBufferInternal(ref this.byteBuffer, minimumLength);
    protected char[] GetCharBuffer(int minimumLength) => EnsureBufferInternal(ref this.charBuffer, minimumLength);

    /// <summary>
    /// Returns the current array when it is long enough; otherwise it rents one of at least
    /// minimumLength, copies the old contents only when copy is set, and returns the old array to
    /// the pool. Rented arrays may be longer than asked, so callers use Length.
    /// </summary>
    private static T[] EnsureBufferInternal<T>([NotNull] ref T[]? buffer, int minimumLength, bool copy = false)
        where T : struct
    {
        if (buffer is null)
        {
            buffer = ArrayPool<T>.Shared.Rent(minimumLength);
        }
        else if (buffer.Length < minimumLength)
        {
            var newBuffer = ArrayPool<T>.Shared.Rent(minimumLength);
            if (copy)
                buffer.AsSpan().CopyTo(newBuffer);
            ArrayPool<T>.Shared.Return(buffer);
            buffer = newBuffer;
        }

        return buffer;
    }
    /// <summary>
    /// Each field is nulled after its array is returned, so a later request rents a fresh array
    /// instead of reusing one the pool now owns.
    /// </summary>
    private void ReleaseBuffers()
    {
        if (this.byteBuffer is not null)
        {
            ArrayPool<byte>.Shared.Return(this.byteBuffer);
            this.byteBuffer = null;
        }
        if (this.charBuffer is not null)
        {
            ArrayPool<char>.Shared.Return(this.charBuffer);
            this.charBuffer = null;
        }
    }
    private static string[] GetLetters(int start)
    {
        var result = new string[26];
        for (var i = 0; i < result.Length; i++)
        {
            result[i] = string.Intern(((char)(start + i)).ToString());
        }

        return result;
    }
}
