/*
 * Finds a byte pattern in a stream using Knuth–Morris–Pratt matching, so each byte is read once
 * with no backtracking. The constructor builds the border table. FindNext consumes the stream up
 * to the end of the first match. FindAll calls FindNext again from there, so its matches never
 * overlap.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Privobex.IO;

/// <summary>
/// Searches a <see cref="Stream"/> for the next matching pattern from the stream's current position.
/// </summary>
public sealed class StreamSearcher
{
    private readonly byte[] pattern;
    /// <summary>
    /// borders[k] is the length of the longest proper prefix of pattern[0..k) that is also its
    /// suffix, with -1 at index 0; for "ABAB" it is [-1,0,0,1,2].
    /// </summary>
    private readonly int[] borders;

    /// <summary>
    /// Initializes a new instance of the <see cref="StreamSearcher"/> class.
    /// </summary>
    /// <param name="pattern">The pattern to look for.</param>
    public StreamSearcher(byte[] pattern)
    {
        if (pattern == null || pattern.Length == 0)
        {
            throw new ArgumentNullException("pattern");
        }
        this.pattern = pattern;
        borders = new int[pattern.Length + 1];
        this.Initialize();
    }

    public long FindNext(Stream stream)
    {
        // Counts only bytes read in this call, so the result is relative to the stream's position
        // on entry.
        long position = 0;
        int b;
        int start = 0;

        while ((b = stream.ReadByte()) != -1)
        {
            position++;
            while (start >= 0 && (byte)b != pattern[start])
            {
                // Falls back to shorter matched prefixes; reaching -1 means none fits, and the
                // increment below restarts at 0.
                start = borders[start];
            }

            start++;
            if (start == pattern.Length)
            {
                // With a 3-byte pattern completed on the fifth byte read, this returns 2, leaving
                // the stream just past the match.
                return position - pattern.Length;
            }
        }

        return -1;
    }

    public IEnumerable<StreamSearchResult> FindAll(Stream stream)
    {
        // Reading Position requires a stream that supports it.
        long initial = stream.Position;
        long start = 0;
        long next = this.FindNext(stream);

        while (next >= 0)
        {
            yield return new StreamSearchResult(start + initial, next);
            // Moves the segment start past the match, because the next FindNext counts from there.
            start += next + this.pattern.Length;
            next = this.FindNext(stream);
        }
    }

    private void Initialize()
    {
        int i = 0, j = -1;
        borders[i] = j;
        while (i < pattern.Length)
        {
            while (j >= 0 && pattern[i] != pattern[j])
            {
                j = borders[j];
            }

            borders[++i] = ++j;
        }
    }
}
