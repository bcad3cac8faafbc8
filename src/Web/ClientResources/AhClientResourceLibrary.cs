/*
 * Reads a packed resource blob from an assembly's manifest resources and serves its entries by
 * path, either as HTTP responses or as readable streams. The blob is a 28-byte header (16-byte
 * format id, Int32 version, Int64 UTC ticks), then the concatenated file contents, then an entry
 * table, and last an 8-byte footer holding the entry count and the byte length of table plus
 * footer. Each constructed library registers itself in a static per-assembly map, which the static
 * TryGetResource consults. LibraryItem objects slice the shared content on demand and decompress
 * Brotli entries when needed.
 */
using System.Buffers;
using System.Buffers.Binary;
using System.Collections.Frozen;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Reflection;
using Privobex.IO;
using Privobex.Web.Handlers;

namespace Privobex.Web.ClientResources;

/// <summary>
/// Represents a collection of client resources embedded in an assembly
/// as a compact binary format, designed for runtime indexing.
/// </summary>
public sealed class AhClientResourceLibrary
{
    private const int FormatVersion = 1;
    private static readonly Guid FormatId = new("78FE7643-6F81-41DD-8A50-65DC33155F2F");

    /// <summary>
    /// Swapped atomically through ImmutableInterlocked, so lookups from other threads need no lock;
    /// only libraries that have been constructed can be found through it.
    /// </summary>
    private static ImmutableDictionary<Assembly, AhClientResourceLibrary> knownLibraries = ImmutableDictionary<Assembly, AhClientResourceLibrary>.Empty;
    private readonly FrozenDictionary<string, ResourceInfo> resourceLookup;
    private readonly ManifestResourceView resourceView;
    /// <summary>
    /// Read from the header and passed to EnableCaching as the timestamp for every entry.
    /// </summary>
    private readonly DateTime resourceTimestamp;
    /// <summary>
    /// Bytes between the header and the entry table; entry offsets count from the start of this
    /// region.
    /// </summary>
    private readonly int contentLength;

    public AhClientResourceLibrary(Assembly assembly, string resourceName)
    {
        ArgumentNullException.ThrowIfNull(assembly);
        ArgumentException.ThrowIfNullOrEmpty(resourceName);

        var resourceView = assembly.GetManifestResourceView(resourceName);

        if (resourceView.Memory.Length < 28)
            throw new InvalidDataException("Embedded resource library is missing its header.");

        var header = resourceView.Memory.Span[..28];
        if (new Guid(header[..16]) != FormatId)
            throw new InvalidDataException("Embedded resource library is missing its header.");

        int formatVersion = BinaryPrimitives.ReadInt32LittleEndian(header[16..20]);
        if (formatVersion != FormatVersion)
            throw new NotSupportedException("Embedded resource format version is invalid.");

        this.resourceTimestamp = new DateTime(BinaryPrimitives.ReadInt64LittleEndian(header[20..28]), DateTimeKind.Utc);

        var footer = resourceView.Memory.Span[^8..];
        int fileCount = BinaryPrimitives.ReadInt32LittleEndian(footer[..4]);
        int resourceInfoLength = BinaryPrimitives.ReadInt32LittleEndian(footer[4..8]);
        // The trailing resourceInfoLength bytes cover the table and the footer, so for a 1000-byte
        // blob with resourceInfoLength 200 the content is 772 bytes at offsets 28 through 799, the
        // table spans 800 through 991 and the footer 992 through 999.
        this.contentLength = resourceView.Memory.Length - 28 - resourceInfoLength;

        // ReadEntries is lazy; ToFrozenDictionary enumerates it here, once, so later lookups are
        // case-insensitive and never touch the table bytes again.
        this.resourceLookup = ReadEntries(
            new ReadOnlyMemoryStream(resourceView.Memory[^resourceInfoLength..^8]),
            fileCount
        ).ToFrozenDictionary(StringComparer.OrdinalIgnoreCase);
        this.resourceView = resourceView;

        // TryAdd keeps the first library registered for an assembly; constructing another for the
        // same assembly leaves the map unchanged.
        ImmutableInterlocked.TryAdd(ref knownLibraries, assembly, this);
    }

    private ReadOnlyMemory<byte> Content => this.resourceView.Memory.Slice(28, this.contentLength);

    public static bool TryGetResource(Assembly assembly, string path, [MaybeNullWhen(false)] out IAhClientResourceLibraryItem resource)
    {
        if (knownLibraries.TryGetValue(assembly, out var library) && library.TryGetResource(path, out resource))
            return true;

        resource = null;
        return false;
    }

    public bool TryGetResource(string path, [MaybeNullWhen(false)] out IAhClientResourceLibraryItem resource)
    {
        if (this.resourceLookup.TryGetValue(path, out var info))
        {
            // A new item is made per lookup; its content type comes from MimeMapping on the
            // requested path.
            resource = new LibraryItem(info, MimeMapping.GetMimeMapping(path), this);
            return true;
        }

        resource = null;
        return false;
    }

    private sealed class LibraryItem(ResourceInfo info, string contentType, AhClientResourceLibrary library) : IAhClientResourceLibraryItem
    {
        public async Task WriteResourceAsync(AhHttpContext context)
        {
            // When EnableCaching returns true nothing is written and the method returns with no
            // body; otherwise the entry's bytes follow.
            if (!context.EnableCaching(library.resourceTimestamp, info.ETag))
            {
                context.Response.ContentType = contentType;

                var content = library.Content.Slice(info.Offset, info.CompressedSize);

                if (info.Flags.HasFlag(ResourceFlags.BrotliCompressed))
                {
                    // Brotli-compressed bytes go out as stored only if the client accepts br;
                    // otherwise they are decompressed into a pooled buffer.
                    if (context.Request.GetSupportedCompressionModes().HasFlag(ContentCompression.Brotli))
                    {
                        context.Response.AppendHeader("Content-Encoding", "br");
                        context.Response.BufferOutput = false;
                        context.Response.AppendHeader("Content-Length", content.Length.ToString());
                        await context.Response.OutputStream.WriteAsync(content, context.CancellationToken);
                    }
                    else
                    {
                        // The pool may hand back a larger array, which is why the write below is
                        // limited to UncompressedSize bytes.
                        var buffer = ArrayPool<byte>.Shared.Rent(info.UncompressedSize);
                        try
                        {
                            // A failed decode or any byte count other than the recorded size ends
                            // the request with a 500 rather than sending a short body.
                            if (!BrotliDecoder.TryDecompress(content.Span, buffer, out var written) || written != info.UncompressedSize)
                                throw new HttpException(500, "Embedded resource content size was unexpected.");

                            context.Response.BufferOutput = false;
                            context.Response.AppendHeader("Content-Length", info.UncompressedSize.ToString());
                            await context.Response.OutputStream.WriteAsync(buffer.AsMemory(0, info.UncompressedSize), context.CancellationToken);
                        }
                        finally
                        {
                            ArrayPool<byte>.Shared.Return(buffer);
                        }
                    }
                }
                else
                {
                    context.Response.BufferOutput = false;
                    context.Response.AppendHeader("Content-Length", content.Length.ToString());
                    await context.Response.OutputStream.WriteAsync(content, context.CancellationToken);
                }
            }
        }

        /// <summary>
        /// Returns a stream over the stored bytes, wrapped in a decompressing BrotliStream for
        /// compressed entries; the caller disposes it.
        /// </summary>
        public Stream Open()
        {
            var data = new ReadOnlyMemoryStream(library.Content.Slice(info.Offset, info.CompressedSize));
            return info.Flags.HasFlag(ResourceFlags.BrotliCompressed)
                ? new BrotliStream(data, CompressionMode.Decompress)
                : data;
        }
    }

    private sealed record ResourceInfo(string ETag, int CompressedSize, int UncompressedSize, int Offset, ResourceFlags Flags);

    [Flags]
    private enum ResourceFlags
    {
        None = 0,
        BrotliCompressed = 1
    }

    /// <summary>
    /// Each entry is a length-prefixed path, a 20-byte hash written as quoted hex for the ETag, an Int32
    /// offset, two Int32 sizes and one flag byte.
    /// </summary>
    private static IEnumerable<KeyValuePair<string, ResourceInfo>> ReadEntries(ReadOnlyMemoryStream stream, int entryCount)
    {
        // leaveOpen is true, so disposing the reader after the loop leaves the memory stream open;
        // ReadString expects the 7-bit-encoded length prefix BinaryReader uses.
        using var reader = new BinaryReader(stream, TalroVel.UTF8Encoding, true);
        for (int i = 0; i < entryCount; i++)
        {
            string path = reader.ReadString();
            // HTTP entity tags are quoted strings.
            string eTag = "\"" + reader.ReadBytes(20).FormatHex(false) + "\"";
            int offset = reader.ReadInt32();
            int compressedSize = reader.ReadInt32();
            int size = reader.ReadInt32();
            var flags = (ResourceFlags)reader.ReadByte();
            yield return KeyValuePair.Create(path, new ResourceInfo(eTag, compressedSize, size, offset, flags));
        }
    }
}
