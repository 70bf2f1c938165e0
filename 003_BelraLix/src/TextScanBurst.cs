/*
 * Summarizes text held as UTF-8 bytes or UTF-16 chars in one decoding pass, producing a
 * TextScanResult with its UTF-16 length, code-point count, line-separator count and OR-ed class
 * flags. TextScan pins the input and the ScanProfile's 128-entry ASCII flag table, then calls a
 * TextScanBurst wrapper. The wrapper forwards through an Entry method to a Burst-compiled Core
 * loop, which decodes one code point ahead so Classify can see what follows. Afterwards
 * ScanProfile.EffectiveFlags adds the trigger bit for non-ASCII text, since the table only covers
 * ASCII. Slice results merge with TextScanResult.Combine, and further helpers convert UTF-8 to
 * UTF-16 or map between code-point and UTF-16 counts.
 */
using System;
using System.Runtime.CompilerServices;
using Unity.Burst;

namespace BelraLix
{
    // One pass over a text's code points, summarizing flags (which classes the text touches)
    // and separators (line-separator count). Summarize is the profile-driven gateway that
    // wraps the Burst entrypoints.
    //
    // Combine merges per-slice results, so each slice is scanned once.

    public struct TextScanResult
    {
        public int chars;           // UTF-16 (C#-string) length, for allocation
        public int codepoints;      // scalar count
        public int separators;      // line/paragraph separator count (hard breaks + lone CR)
        public uint flags;          // flags OR-ed over the text
        /// <summary>
        /// Holds whatever the decoder produced, so for UTF-16 input it can be a lone surrogate;
        /// that is what lets Combine rejoin a pair split between slices.
        /// </summary>
        public int lastCodepoint;   // -1 for empty text: boundary context for Combine
        public int firstCodepoint;  // -1 for empty text: boundary context for Combine

        // Fold `b` onto `a` in text order. flags/chars/codepoints need no boundary handling;
        // the fix-ups are the two cross-boundary cases: a CRLF split across the slices is one
        // break, and a surrogate pair split across the slices is one code point.
        public static TextScanResult Combine(in TextScanResult a, in TextScanResult b)
        {
            // An empty side has first/last code point -1, so returning the other side unchanged
            // keeps those -1 markers out of the boundary checks below.
            if (a.codepoints == 0) return b;
            if (b.codepoints == 0) return a;
            var r = new TextScanResult
            {
                chars = a.chars + b.chars,
                codepoints = a.codepoints + b.codepoints,
                separators = a.separators + b.separators,
                flags = a.flags | b.flags,
                firstCodepoint = a.firstCodepoint,
                lastCodepoint = b.lastCodepoint,
            };
            // The scan of `a` saw CR as its last code point with next -1 and counted it as a lone
            // CR; since `b` starts with LF, the pair is one CRLF break, so one count is removed.
            if (a.lastCodepoint == 0x0D && b.firstCodepoint == 0x0A) r.separators--;
            // Each lone surrogate was counted as one code point and one char, so chars is already
            // right (1+1 = 2) and only the code-point count drops by one.
            if (a.lastCodepoint >= 0xD800 && a.lastCodepoint <= 0xDBFF &&
                b.firstCodepoint >= 0xDC00 && b.firstCodepoint <= 0xDFFF)
            {
                r.codepoints--;
                // If the low surrogate was all of `b`, the merged text now ends in the joined
                // scalar. Example: 0xD83D then 0xDE00 gives 0x10000 + (0x3D << 10) + 0x200 =
                // 0x1F600.
                if (b.codepoints == 1) r.lastCodepoint = 0x10000 + ((a.lastCodepoint - 0xD800) << 10) + (b.firstCodepoint - 0xDC00);
                if (a.codepoints == 1) r.firstCodepoint = 0x10000 + ((a.lastCodepoint - 0xD800) << 10) + (b.firstCodepoint - 0xDC00);
            }
            return r;
        }
    }

    // Per-ASCII flag table plus the trigger set of the scan.
    public sealed class ScanProfile
    {
        /// <summary>
        /// Indexed directly by ASCII code point; bit 1 is never needed here, as the scan sets it
        /// itself for non-ASCII, and bit 4 is the trigger bit managed by SetTriggers.
        /// </summary>
        internal readonly byte[] asciiFlags = new byte[128]; // per ASCII code point: facts OR-able in the scan
        internal bool nonAsciiTriggers;                      // any trigger beyond ASCII

        // Runtime trigger set -> the option bit (4) of the ASCII triggers; non-ASCII triggers
        // route every non-ASCII character to the option bit as well.
        public void SetTriggers(string triggers)
        {
            // 251 is every bit except 4, so other facts stored in the table survive a trigger
            // rebuild.
            for (int i = 0; i < asciiFlags.Length; i++) asciiFlags[i] &= 251; // option bit rebuilt below
            nonAsciiTriggers = triggers == null;
            if (triggers == null)
            {
                // No trigger set: assume every character is a trigger rather than treating none as one.
                for (int i = 0; i < asciiFlags.Length; i++) asciiFlags[i] |= 4;
                return;
            }
            for (int i = 0; i < triggers.Length; i++)
            {
                char c = triggers[i];
                // Only chars below 128 can index the table; any other trigger cannot be recorded
                // per character and instead marks all non-ASCII text through EffectiveFlags.
                if (c < 128) asciiFlags[c] |= 4;
                else nonAsciiTriggers = true;
            }
        }

        /// <summary>
        /// Two profiles classify identically only if every table entry and the non-ASCII trigger
        /// switch agree; a null profile is never equal.
        /// </summary>
        public bool SameClasses(ScanProfile other)
        {
            if (other == null) return false;
            if (nonAsciiTriggers != other.nonAsciiTriggers) return false;
            for (int i = 0; i < asciiFlags.Length; i++)
                if (asciiFlags[i] != other.asciiFlags[i]) return false;
            return true;
        }

        internal uint EffectiveFlags(uint scanned)
        {
            // Bit 1 is set by Classify for any code point of 128 or more, so with a non-ASCII
            // trigger such as "é", any non-ASCII text gains bit 4, not just text containing "é".
            if (nonAsciiTriggers && (scanned & 1u) != 0) // non-ASCII seen
                scanned |= 4u;
            return scanned;
        }
    }

    [BurstCompile]
    internal static unsafe partial class TextScanBurst
    {
        const int Replacement = 0xFFFD;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static int DecodeUtf8(byte* p, int len, ref int pos)
        {
            // Each invalid or truncated sequence consumes only its first byte and yields U+FFFD,
            // so the following bytes are examined again. Example: E2 82 41 decodes as FFFD (E2),
            // FFFD (0x82 is below C2), then 0x41.
            byte b0 = p[pos];
            if (b0 < 0x80) { pos += 1; return b0; }
            if (b0 < 0xC2) { pos += 1; return Replacement; } // stray continuation byte, overlong lead
            if (b0 < 0xE0)
            {
                if (pos + 1 >= len || (p[pos + 1] & 0xC0) != 0x80) { pos += 1; return Replacement; }
                // Example: C3 A9 gives (0x03 << 6) | 0x29 = 0xE9.
                int cp = ((b0 & 0x1F) << 6) | (p[pos + 1] & 0x3F);
                pos += 2;
                return cp; // C2..DF lead never decodes overlong
            }
            if (b0 < 0xF0)
            {
                if (pos + 2 >= len || (p[pos + 1] & 0xC0) != 0x80 || (p[pos + 2] & 0xC0) != 0x80) { pos += 1; return Replacement; }
                int cp = ((b0 & 0x0F) << 12) | ((p[pos + 1] & 0x3F) << 6) | (p[pos + 2] & 0x3F);
                // E0 leads with small second bytes land below 0x800 and ED A0..BF lands in the
                // surrogate range; both are rejected here after decoding.
                if (cp < 0x0800 || (cp >= 0xD800 && cp <= 0xDFFF)) { pos += 1; return Replacement; } // overlong or surrogate
                pos += 3;
                return cp;
            }
            if (b0 < 0xF5)
            {
                if (pos + 3 >= len || (p[pos + 1] & 0xC0) != 0x80 || (p[pos + 2] & 0xC0) != 0x80 || (p[pos + 3] & 0xC0) != 0x80) { pos += 1; return Replacement; }
                int cp = ((b0 & 0x07) << 18) | ((p[pos + 1] & 0x3F) << 12) | ((p[pos + 2] & 0x3F) << 6) | (p[pos + 3] & 0x3F);
                if (cp < 0x10000 || cp > 0x10FFFF) { pos += 1; return Replacement; } // overlong or beyond Unicode
                pos += 4;
                return cp;
            }
            pos += 1;
            return Replacement; // F5..FF lead (beyond Unicode)
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static int DecodeUtf16(ushort* p, int len, ref int pos)
        {
            ushort c = p[pos];
            // A high surrogate joins only with a low surrogate still inside the buffer; one at the
            // very end comes back alone, and Combine can rejoin it with the next slice.
            if (c >= 0xD800 && c <= 0xDBFF && pos + 1 < len)
            {
                ushort lo = p[pos + 1];
                if (lo >= 0xDC00 && lo <= 0xDFFF)
                {
                    pos += 2;
                    // Example: 0xD83D 0xDE00 gives 0x10000 + (0x3D << 10) + 0x200 = 0x1F600.
                    return 0x10000 + ((c - 0xD800) << 10) + (lo - 0xDC00);
                }
            }
            pos += 1; // a lone surrogate decodes as itself
            return c;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static void Classify(int cp, int nextCp, byte* asciiFlags, ref TextScanResult r)
        {
            r.codepoints++;
            // Code points above 0xFFFF need a surrogate pair in a C# string; lone surrogates and
            // U+FFFD replacements count as one unit.
            r.chars += cp >= 0x10000 ? 2 : 1;
            if (cp < 128)
            {
                r.flags |= asciiFlags[cp];
                // nextCp is -1 at the end of the input, so a trailing CR always counts here;
                // Combine removes it again if the next slice starts with LF.
                if (cp == 0x0A || (cp >= 0x1C && cp <= 0x1E) || (cp == 0x0D && nextCp != 0x0A))
                    r.separators++; // LF, FS, GS, RS, and CR not part of a CRLF pair
            }
            else
            {
                r.flags |= 1u; // non-ASCII
                if (cp == 0x85 || cp == 0x2029) r.separators++; // NEL, PARAGRAPH SEPARATOR
            }
        }

        // No [BurstCompile] attribute on these wrappers; they forward to the entrypoints.
        internal static void SummarizeUtf8(byte* p, int len, byte* asciiFlags, TextScanResult* result)
        {
            SummarizeUtf8Entry(p, len, asciiFlags, result);
        }

        internal static void SummarizeUtf16(ushort* p, int len, byte* asciiFlags, TextScanResult* result)
        {
            SummarizeUtf16Entry(p, len, asciiFlags, result);
        }

        internal static int DecodeUtf8ToUtf16(byte* p, int len, int skipChars, ushort* dst, int dstLen)
        {
            return DecodeUtf8ToUtf16Entry(p, len, skipChars, dst, dstLen);
        }

        internal static int Utf8CharsForCodepoints(byte* p, int len, int codepoints)
        {
            return Utf8CharsForCodepointsEntry(p, len, codepoints);
        }

        internal static int Utf8CodepointsForChars(byte* p, int len, int chars)
        {
            return Utf8CodepointsForCharsEntry(p, len, chars);
        }

        // The entry points the wrappers call; they run the Burst-compiled bodies directly.
        internal static void SummarizeUtf8Entry(byte* p, int len, byte* asciiFlags, TextScanResult* result) => SummarizeUtf8Core(p, len, asciiFlags, result);

        internal static void SummarizeUtf16Entry(ushort* p, int len, byte* asciiFlags, TextScanResult* result) => SummarizeUtf16Core(p, len, asciiFlags, result);

        internal static int DecodeUtf8ToUtf16Entry(byte* p, int len, int skipChars, ushort* dst, int dstLen) => DecodeUtf8ToUtf16Core(p, len, skipChars, dst, dstLen);

        internal static int Utf8CharsForCodepointsEntry(byte* p, int len, int codepoints) => Utf8CharsForCodepointsCore(p, len, codepoints);

        internal static int Utf8CodepointsForCharsEntry(byte* p, int len, int chars) => Utf8CodepointsForCharsCore(p, len, chars);

        // Burst-compiled scan bodies.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [BurstCompile(CompileSynchronously = true)]
        internal static void SummarizeUtf8Core(byte* p, int len, byte* asciiFlags, TextScanResult* result)
        {
            // The -1 markers stay in place for empty input, which Combine treats as an empty
            // slice.
            TextScanResult r = new TextScanResult { lastCodepoint = -1, firstCodepoint = -1 };
            int pos = 0;
            if (pos < len)
            {
                int cp = DecodeUtf8(p, len, ref pos);
                r.firstCodepoint = cp;
                // `cp` is classified only after its successor is decoded, so CR can be told apart
                // from CRLF; next = -1 ends the loop after the last code point is classified.
                while (true)
                {
                    int next = -1;
                    if (pos < len) next = DecodeUtf8(p, len, ref pos);
                    Classify(cp, next, asciiFlags, ref r);
                    if (next < 0) break;
                    cp = next;
                }
                r.lastCodepoint = cp;
            }
            *result = r;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [BurstCompile(CompileSynchronously = true)]
        internal static void SummarizeUtf16Core(ushort* p, int len, byte* asciiFlags, TextScanResult* result)
        {
            TextScanResult r = new TextScanResult { lastCodepoint = -1, firstCodepoint = -1 };
            int pos = 0;
            if (pos < len)
            {
                // Same one-ahead loop as the UTF-8 scan, reading UTF-16 units; lone surrogates
                // pass through as their own values.
                int cp = DecodeUtf16(p, len, ref pos);
                r.firstCodepoint = cp;
                while (true)
                {
                    int next = -1;
                    if (pos < len) next = DecodeUtf16(p, len, ref pos);
                    Classify(cp, next, asciiFlags, ref r);
                    if (next < 0) break;
                    cp = next;
                }
                r.lastCodepoint = cp;
            }
            *result = r;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [BurstCompile(CompileSynchronously = true)]
        internal static int DecodeUtf8ToUtf16Core(byte* p, int len, int skipChars, ushort* dst, int dstLen)
        {
            // skipChars counts UTF-16 units to drop from the start of the decoded text before
            // writing; the return value is the number of units written, at most dstLen.
            int pos = 0, written = 0, toSkip = skipChars;
            while (pos < len && written < dstLen)
            {
                int cp = DecodeUtf8(p, len, ref pos);
                if (cp >= 0x10000)
                {
                    int v = cp - 0x10000;
                    ushort hi = (ushort)(0xD800 + (v >> 10));
                    ushort lo = (ushort)(0xDC00 + (v & 0x3FF));
                    if (toSkip >= 2) { toSkip -= 2; continue; }
                    // A skip that ends inside a surrogate pair drops only the high half. Example:
                    // skipChars = 1 over "😀a" writes 0xDE00 then 'a'.
                    if (toSkip == 1) { toSkip = 0; dst[written++] = lo; continue; }
                    dst[written++] = hi;
                    if (written < dstLen) dst[written++] = lo;
                }
                else if (toSkip > 0) { toSkip--; }
                else { dst[written++] = (ushort)cp; }
            }
            return written;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [BurstCompile(CompileSynchronously = true)]
        internal static int Utf8CharsForCodepointsCore(byte* p, int len, int codepoints)
        {
            // Returns the UTF-16 length of the first `codepoints` code points, stopping early if
            // the bytes run out. Example: "a😀b" with 2 gives 1 + 2 = 3.
            int pos = 0, chars = 0;
            for (int n = 0; pos < len && n < codepoints; n++)
            {
                int cp = DecodeUtf8(p, len, ref pos);
                chars += cp >= 0x10000 ? 2 : 1;
            }
            return chars;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [BurstCompile(CompileSynchronously = true)]
        internal static int Utf8CodepointsForCharsCore(byte* p, int len, int chars)
        {
            int pos = 0, count = 0;
            // A surrogate pair straddling the limit is still counted. Example: "a😀" with chars = 2
            // leaves chars at 1 after 'a', then at -1 after the emoji, returning 2.
            while (pos < len && chars > 0)
            {
                int cp = DecodeUtf8(p, len, ref pos);
                chars -= cp >= 0x10000 ? 2 : 1;
                count++;
            }
            return count;
        }
    }

    internal static unsafe class TextScan
    {
        public static TextScanResult Summarize(ReadOnlySpan<byte> utf8, ScanProfile profile)
        {
            TextScanResult r;
            // An empty span pins as a null pointer with length 0; the Core loop never reads it
            // because pos < len fails at once.
            fixed (byte* p = &utf8.GetPinnableReference())
            fixed (byte* flags = profile.asciiFlags)
                TextScanBurst.SummarizeUtf8(p, utf8.Length, flags, &r);
            // The Burst scan only sees the ASCII table, so the non-ASCII trigger rule is applied
            // here afterwards.
            r.flags = profile.EffectiveFlags(r.flags);
            return r;
        }

        public static TextScanResult Summarize(ReadOnlySpan<char> text, ScanProfile profile)
        {
            TextScanResult r;
            fixed (char* p = &text.GetPinnableReference())
            fixed (byte* flags = profile.asciiFlags)
                TextScanBurst.SummarizeUtf16((ushort*)p, text.Length, flags, &r);
            r.flags = profile.EffectiveFlags(r.flags);
            return r;
        }

        public static int DecodeUtf8(ReadOnlySpan<byte> utf8, int skipChars, Span<char> destination)
        {
            // Returning 0 before pinning means an empty destination or input never reaches the
            // decoder.
            if (destination.IsEmpty || utf8.IsEmpty) return 0;
            fixed (byte* p = &utf8.GetPinnableReference())
            fixed (char* d = &destination.GetPinnableReference())
                return TextScanBurst.DecodeUtf8ToUtf16(p, utf8.Length, skipChars, (ushort*)d, destination.Length);
        }

        public static int Utf8CharsForCodepoints(ReadOnlySpan<byte> utf8, int codepoints)
        {
            // Zero or negative limits and empty input all give 0 without decoding.
            if (utf8.IsEmpty || codepoints <= 0) return 0;
            fixed (byte* p = &utf8.GetPinnableReference())
                return TextScanBurst.Utf8CharsForCodepoints(p, utf8.Length, codepoints);
        }

        public static int Utf8CodepointsForChars(ReadOnlySpan<byte> utf8, int chars)
        {
            if (utf8.IsEmpty || chars <= 0) return 0;
            fixed (byte* p = &utf8.GetPinnableReference())
                return TextScanBurst.Utf8CodepointsForChars(p, utf8.Length, chars);
        }
    }
}
