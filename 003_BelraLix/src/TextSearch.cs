/*
 * Searches text held as an array of code points for a UTF-16 query. FindAll decodes the query into
 * code points, folding case when the comparison asks for it, and tries it at each position.
 * Matches are reported as TextRange values in code-point units, and each match resumes the search
 * after its end. RangeText turns such a range back into a string with UnicodeData.EncodeUtf16.
 */
using System;

namespace BelraLix
{
    // Codepoint-array text search; strings materialize only for result substrings.
    internal static class TextSearch
    {
        const int StackQueryChars = 64;

        internal static int FindAll(ReadOnlySpan<int> text, ReadOnlySpan<char> query,
            StringComparison comparison, Span<TextRange> results)
        {
            if (query.IsEmpty || results.IsEmpty) return 0;
            // The comparison only selects whether both sides are folded with GetSimpleLowercase;
            // the culture variants otherwise compare code points exactly as the ordinal ones do.
            bool ignoreCase = IsIgnoreCase(comparison);
            // Sized by chars, which is never less than the number of code points, since each code
            // point takes at least one char. Example: "a😀" is 3 chars but 2 code points.
            Span<int> queryCps = query.Length <= StackQueryChars ? stackalloc int[query.Length] : new int[query.Length];
            int queryCount = DecodeQuery(query, ignoreCase, queryCps);
            int count = 0;
            // Positions and lengths are code-point indices into `text`; the loop stops once
            // `results` is full, so further matches are not counted.
            for (int at = 0; at + queryCount <= text.Length && count < results.Length; at++)
            {
                if (MatchesAt(text, at, queryCps.Slice(0, queryCount), ignoreCase))
                {
                    results[count++] = new TextRange(at, queryCount);
                    // Together with the loop's increment this moves past the whole match. Example:
                    // "aaaa" searched for "aa" yields ranges at 0 and 2 only.
                    at += queryCount - 1; // non-overlapping results
                }
            }
            return count;
        }

        internal static string RangeText(ReadOnlySpan<int> text, TextRange range)
        {
            if (range.start < 0 || range.length < 0 || range.End > text.Length)
                throw new ArgumentOutOfRangeException(nameof(range),
                    $"Range {range.start}..{range.End} is outside 0..{text.Length}.");
            if (range.length == 0) return string.Empty;
            // Two units per code point covers the worst case, where every code point needs a
            // surrogate pair.
            char[] buffer = new char[range.length * 2]; // 2 UTF-16 units per code point
            int units = 0;
            for (int i = range.start; i < range.End; i++)
                units += UnicodeData.EncodeUtf16(text[i], buffer, units);
            return new string(buffer, 0, units);
        }

        static bool IsIgnoreCase(StringComparison comparison)
        {
            return comparison == StringComparison.OrdinalIgnoreCase
                || comparison == StringComparison.CurrentCultureIgnoreCase
                || comparison == StringComparison.InvariantCultureIgnoreCase;
        }

        static int DecodeQuery(ReadOnlySpan<char> query, bool ignoreCase, Span<int> queryCps)
        {
            int count = 0;
            for (int i = 0; i < query.Length;)
            {
                int cp = (int)UnicodeData.DecodeAt(query, i, out int len);
                i += len;
                queryCps[count++] = ignoreCase ? UnicodeData.GetSimpleLowercase(cp) : cp;
            }
            return count;
        }

        // UTF-16 char index of a code point index.
        static int CharIndexOfCodepoint(ReadOnlySpan<char> text, int codepointIndex)
        {
            int chars = 0;
            // A high surrogate followed by a low one advances two units and anything else one, so
            // lone surrogates count as one code point. Example: "😀b" with index 1 gives 2.
            for (int i = 0; i < codepointIndex && chars < text.Length; i++)
                chars += char.IsHighSurrogate(text[chars]) && chars + 1 < text.Length
                         && char.IsLowSurrogate(text[chars + 1]) ? 2 : 1;
            return chars;
        }

        static bool MatchesAt(ReadOnlySpan<int> text, int at, ReadOnlySpan<int> queryCps, bool ignoreCase)
        {
            for (int i = 0; i < queryCps.Length; i++)
            {
                int cp = text[at + i];
                // The query was folded once in DecodeQuery, so only the text side is folded here
                // for each comparison.
                if (ignoreCase) cp = UnicodeData.GetSimpleLowercase(cp);
                if (cp != queryCps[i]) return false;
            }
            return true;
        }

    }
}
