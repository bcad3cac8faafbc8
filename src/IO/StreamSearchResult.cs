namespace Privobex.IO;

/// <summary>
/// A stretch of a stream that <see cref="StreamSearcher.FindAll"/> found before a match of its
/// pattern: where it starts in the stream, and its length.
/// </summary>
public readonly record struct StreamSearchResult(long Start, long Length);
