/*
 * Overlays a tag's parameter string on a defaults string, position by position, and returns an
 * interned result. Apply handles the cases where one side is empty. Otherwise Merge fills a
 * scratch buffer through two mutually recursive passes: MergeSegmentsInto pairs ';'-separated
 * segments, and MergeSegmentInto either merges the ','-separated tokens of a pair or, for a
 * parenthesised pair, writes the brackets and recurses into the inner text.
 */
using System;

namespace BelraLix
{
    /// <summary>
    /// Encapsulates the default-params resolution algorithm.
    /// </summary>
    internal static class ParameterLayerResolver
    {
        /// <summary>
        /// Resolves the effective parameters for a tag from layers 0 (tag) and 1 (defaults).
        /// </summary>
        public static string Apply(ReadOnlySpan<char> parameter, ReadOnlySpan<char> defaults)
        {
            // With no defaults there is nothing to overlay, so the parameter is returned as is, or
            // null when it is empty as well.
            if (defaults.IsEmpty)
            {
                return parameter.IsEmpty ? null : SpanIntern.Get(parameter);
            }

            if (parameter.IsEmpty)
            {
                return SpanIntern.Get(defaults);
            }

            return Merge(parameter, defaults);
        }

        private static string Merge(ReadOnlySpan<char> fromText, ReadOnlySpan<char> defaults)
        {
            int capacity = fromText.Length + defaults.Length;
            // Small results live on the stack to avoid a heap allocation; 256 chars is the cutoff.
            Span<char> buf = capacity <= 256
                ? stackalloc char[capacity]
                : new char[capacity];
            int length = MergeSegmentsInto(buf, 0, fromText, defaults);
            return SpanIntern.Get(buf.Slice(0, length));
        }

        private static int MergeSegmentsInto(
            Span<char> buf,
            int pos,
            ReadOnlySpan<char> textSpan,
            ReadOnlySpan<char> defSpan)
        {
            bool firstSegment = true;
            // Both inputs are consumed in lockstep, so the nth segment of the text pairs with the
            // nth segment of the defaults, and the loop continues until the longer side runs out.
            while (textSpan.Length > 0 || defSpan.Length > 0)
            {
                int textSep = ParameterTokenizer.Next(textSpan, ';', out ReadOnlySpan<char> textSegment);
                textSpan = textSpan.Slice(textSep);

                int defSep = ParameterTokenizer.Next(defSpan, ';', out ReadOnlySpan<char> defSegment);
                defSpan = defSpan.Slice(defSep);

                if (!firstSegment)
                {
                    buf[pos++] = ';';
                }

                firstSegment = false;
                // An empty text segment takes the default segment verbatim; it is not trimmed or
                // split.
                if (textSegment.IsEmpty)
                {
                    defSegment.CopyTo(buf.Slice(pos));
                    pos += defSegment.Length;
                    continue;
                }

                pos = MergeSegmentInto(buf, pos, textSegment, defSegment);
            }

            // Pairs where both segments are empty still add a ';', so trailing separators are
            // removed here, for example "a;;" becomes "a".
            while (pos > 0 && buf[pos - 1] == ';')
            {
                pos--;
            }

            return pos;
        }

        private static int MergeSegmentInto(
            Span<char> buf,
            int pos,
            ReadOnlySpan<char> text,
            ReadOnlySpan<char> defaults)
        {
            text = text.Trim();
            defaults = defaults.Trim();
            bool textGroup = ParameterTokenizer.HasOuterGroup(text);
            bool defaultsGroup = ParameterTokenizer.HasOuterGroup(defaults);
            if (!textGroup && !defaultsGroup)
            {
                return MergeTokensInto(buf, pos, text, defaults);
            }

            // Brackets are written when either side is wrapped, so an unwrapped side is merged as
            // though it sat inside the same brackets.
            buf[pos++] = '(';
            pos = MergeSegmentsInto(buf, pos, Inner(text, textGroup), Inner(defaults, defaultsGroup));
            buf[pos++] = ')';
            return pos;
        }

        private static ReadOnlySpan<char> Inner(ReadOnlySpan<char> value, bool group)
        {
            // Drops the first and last characters, the outer brackets that HasOuterGroup reported.
            return group ? value.Slice(1, value.Length - 2) : value;
        }

        private static int MergeTokensInto(
            Span<char> buf,
            int pos,
            ReadOnlySpan<char> text,
            ReadOnlySpan<char> defaults)
        {
            bool firstToken = true;
            while (text.Length > 0 || defaults.Length > 0)
            {
                int textSep = ParameterTokenizer.Next(text, ',', out ReadOnlySpan<char> textToken);
                text = text.Slice(textSep);
                textToken = textToken.Trim();

                int defSep = ParameterTokenizer.Next(defaults, ',', out ReadOnlySpan<char> defToken);
                defaults = defaults.Slice(defSep);
                defToken = defToken.Trim();

                // Tokens are chosen by position, and the text wins unless its token is blank. For
                // example, text "a,,c" with defaults "x,y,z,w" gives a, y, c, w, which produces
                // "a,y,c,w".
                ReadOnlySpan<char> token = textToken.Length > 0 ? textToken : defToken;
                if (!firstToken)
                {
                    buf[pos++] = ',';
                }

                firstToken = false;
                token.CopyTo(buf.Slice(pos));
                pos += token.Length;
            }

            // Trailing empty tokens leave dangling commas; for example, text "a" with defaults
            // "x,," would give "a,,", which is cut back to "a".
            while (pos > 0 && buf[pos - 1] == ',')
            {
                pos--;
            }

            return pos;
        }
    }
}
