/*
 * Builds case-insensitive matchers from patterns in which '*' stands for any run of characters.
 * TryCreate looks at leading, trailing and inner stars and picks the simplest matcher that fits.
 * It fails only for patterns with no '*' at all, and Create then matches those against the whole
 * value, ignoring case.
 */
using System.Diagnostics.CodeAnalysis;

namespace Privobex;

public abstract class WildcardMatcher
{
    private protected WildcardMatcher()
    {
    }

    public static bool TryCreate(string expression, [MaybeNullWhen(false)] out WildcardMatcher matcher)
    {
        ArgumentException.ThrowIfNullOrEmpty(expression);

        var startsWith = expression.StartsWith('*');
        var endsWith = expression.EndsWith('*');
        // match is the pattern without its outer stars; for "*" or "**" it is empty, which gives
        // All.
        var match = expression.Trim('*');

        if (match == string.Empty && (startsWith || endsWith))
            matcher = new All();
        else if (!match.Contains('*'))
        {
            // With no inner star, "*ab*" gives Contains("ab"), "*ab" gives EndsWith, "ab*" gives
            // StartsWith, and plain "ab" gives null, so TryCreate returns false.
            matcher = startsWith switch
            {
                true when endsWith => new Contains(match),
                true => new EndsWith(match),
                false when endsWith => new StartsWith(match),
                _ => null
            };
        }
        else
        {
            // Empty pieces from repeated stars are dropped and whitespace around each piece is
            // trimmed. For "a*b*c" the parts are a, b and c; with no outer stars, a becomes the
            // prefix, c the suffix and b the only inner piece.
            var parts = match.Split('*', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).AsSpan();
            string? sw = null;
            if (!startsWith && !parts.IsEmpty)
            {
                sw = parts[0];
                parts = parts[1..];
            }
            string? ew = null;
            if (!endsWith && !parts.IsEmpty)
            {
                ew = parts[^1];
                parts = parts[..^1];
            }
            matcher = new Complex(sw, ew, parts.ToArray());
        }

        return matcher != null;
    }

    public static WildcardMatcher Create(string expression) => TryCreate(expression, out var matcher) ? matcher : new Exact(expression);

    public abstract bool IsMatch(ReadOnlySpan<char> value);

    private sealed class Exact(string match) : WildcardMatcher
    {
        public override bool IsMatch(ReadOnlySpan<char> value) => value.Equals(match.AsSpan(), StringComparison.OrdinalIgnoreCase);
    }
    private sealed class All : WildcardMatcher
    {
        public override bool IsMatch(ReadOnlySpan<char> value) => true;
    }
    private sealed class StartsWith(string match) : WildcardMatcher
    {
        public override bool IsMatch(ReadOnlySpan<char> value) => value.StartsWith(match.AsSpan(), StringComparison.OrdinalIgnoreCase);
    }
    private sealed class EndsWith(string match) : WildcardMatcher
    {
        public override bool IsMatch(ReadOnlySpan<char> value) => value.EndsWith(match.AsSpan(), StringComparison.OrdinalIgnoreCase);
    }
    private sealed class Contains(string match) : WildcardMatcher
    {
        public override bool IsMatch(ReadOnlySpan<char> value) => value.Contains(match.AsSpan(), StringComparison.OrdinalIgnoreCase);
    }
    private sealed class Complex(string? startsWith, string? endsWith, string[] contains) : WildcardMatcher
    {
        public override bool IsMatch(ReadOnlySpan<char> value)
        {
            var match = value;
            if (startsWith != null)
            {
                if (!value.StartsWith(startsWith.AsSpan(), StringComparison.OrdinalIgnoreCase))
                    return false;
                else
                    match = match[startsWith.Length..];
            }
            // The suffix is checked only on what remains after the prefix, so the two cannot
            // overlap: "ab*b" does not match "ab".
            if (endsWith != null)
            {
                if (!match.EndsWith(endsWith.AsSpan(), StringComparison.OrdinalIgnoreCase))
                    return false;
                else
                    match = match[..^endsWith.Length];
            }
            // Inner pieces are searched left to right, each starting after the end of the previous
            // match, so they must appear in the value in pattern order without overlapping.
            foreach (var c in contains)
            {
                var cndx = match.IndexOf(c.AsSpan(), StringComparison.OrdinalIgnoreCase);
                if (cndx < 0)
                    return false;
                else
                    match = match[(cndx + c.Length)..];
            }
            return true;
        }
    }
}
