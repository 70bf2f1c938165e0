using System;
using System.Runtime.CompilerServices;

namespace BelraLix
{
    /// <summary>
    /// Recognises grapheme clusters that form renderable emoji sequences (ZWJ families,
    /// skin-tone modifiers, keycaps, regional-indicator flags) so the shaper can apply the
    /// platform emoji-font fallback for them.
    ///
    /// Only complete sequences are recognised — partial ones such as 👨‍ (man + ZWJ with no
    /// continuation) stay on the text-font path. An isolated code point with emoji
    /// <em>presentation</em> still matches by itself.
    ///
    /// We check the structural shape of the sequence rather than consulting
    /// the full RGI emoji-zwj-sequence table. An extended-pictographic code point followed by
    /// variation selector-16 (U+FE0F) is treated as an emoji sequence.
    /// </summary>
    internal static class EmojiSequenceClassifier
    {
        /// <summary>True when <paramref name="cluster"/> is a complete emoji sequence.</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsEmojiCluster(ReadOnlySpan<int> cluster)
        {
            // Empty input is never an emoji sequence; this check also guards the cluster[0] read
            // below.
            if (cluster.IsEmpty) return false;
            int first = cluster[0];
            int length = cluster.Length;

            // Text presentation (VS15, U+FE0E) forces the text-font path.
            if (length >= 2 && cluster[1] == 0xFE0E) return false;

            // Code points below U+2000 always return from this branch, so their emoji-presentation
            // property is never consulted.
            if ((uint)first < 0x2000u)
            {
                // Keycap sequence: [0-9#*] + VS16? + keycap mark.
                if (UnicodeData.IsKeycapBase(first))
                    return length >= 2 && IsKeycapSequence(cluster);

                // Other emoji with an explicit variation selector (♥️ ☺️). A bare ♥ shapes
                // correctly through the text font fallback, so no VS16 → not an emoji cluster.
                return length >= 2 && cluster[1] == 0xFE0F
                    && UnicodeData.Provider.IsExtendedPictographic(first);
            }

            // Regional indicators: exactly a country pair (both RI, nothing else).
            if (UnicodeData.IsRegionalIndicator(first))
                return length == 2 && UnicodeData.IsRegionalIndicator(cluster[1]);

            var provider = UnicodeData.Provider;
            // An emoji-presentation base counts as an emoji cluster on its own, even with nothing
            // after it.
            if (provider.IsEmojiPresentation(first)) return true;
            // A text-default pictographic needs a second code point (VS16, a skin-tone modifier or
            // a ZWJ continuation) to count.
            if (length < 2 || !provider.IsExtendedPictographic(first)) return false;

            int second = cluster[1];
            return second == 0xFE0F || UnicodeData.IsEmojiModifier(second)
                || IsZwjSequence(cluster);
        }

        /// <summary>Keycap: [0-9#*] + VS16? + U+20E3, with no plain character interposed.</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static bool IsKeycapSequence(ReadOnlySpan<int> cluster)
        {
            int length = cluster.Length;
            // Only two or three code points pass: 1 + U+20E3, or 1 + U+FE0F + U+20E3; anything
            // longer is rejected.
            if (cluster[length - 1] != 0x20E3) return false;
            return length == 2 || (length == 3 && cluster[1] == 0xFE0F);
        }

        /// <summary>A ZWJ whose immediately following codepoint is extended-pictographic,
        /// anywhere past the first position.</summary>
        private static bool IsZwjSequence(ReadOnlySpan<int> cluster)
        {
            var provider = UnicodeData.Provider;
            // Stopping at Length - 2 keeps cluster[i + 1] in range, so clusters shorter than three
            // never match here.
            for (int i = 1; i < cluster.Length - 1; i++)
            {
                if (cluster[i] == 0x200D && provider.IsExtendedPictographic(cluster[i + 1]))
                    return true;
            }
            return false;
        }
    }
}
