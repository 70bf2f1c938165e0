using System;
using System.Runtime.CompilerServices;

namespace BelraLix
{
    /// <summary>
    /// One chunk of a <see cref="Rope"/>: text stored either as a verbatim
    /// UTF-8 slice of the backing file (clean blocks — matching the on-disk encoding, so a
    /// saved block is a plain byte copy) or as UTF-16 in a gap buffer (dirty blocks after
    /// an edit). Shared blocks are never mutated in place.
    /// </summary>
    internal sealed class TextBlock
    {
        /// <summary>Target block size; blocks split at or above <see cref="MaxChars"/>.</summary>
        public const int TargetChars = 4096;

        /// <summary>Hard upper bound — a single edit may grow past this before splitting.</summary>
        public const int MaxChars = 8192;

        /// <summary>
        /// Every UTF-16 buffer is allocated with at least this many spare slots, e.g. a 100-char
        /// text gets a 164-char array with the gap at [100, 164).
        /// </summary>
        private const int MinGap = 64;

        // UTF-8 backing (clean block) — a verbatim slice of the source bytes …
        private ReadOnlyMemory<byte> utf8;

        // … or UTF-16 gap buffer (dirty block): chars[..gapStart] + chars[gapEnd..].
        private char[] chars;
        /// <summary>
        /// Logical length is chars.Length - (gapEnd - gapStart); slots inside the gap hold stale
        /// data and are never read or scanned.
        /// </summary>
        private int gapStart;
        private int gapEnd;
        private bool isUtf16;

        /// <summary>
        /// These counts must describe the current content; every mutating method ends with
        /// Resummarize to keep them in step.
        /// </summary>
        private int charCount;
        private int codepointCount;
        private int separatorCount;
        private uint flags;

        // Rope-level reference count (shared blocks are never mutated in place).
        private int refCount = 1;

        // First and last codepoint of the block, for O(1) cross-block pair tests.
        private int firstCodepoint = -1;
        private int lastCodepoint = -1;

        private TextBlock() { }

        /// <summary>UTF-16 code units.</summary>
        public int CharCount => charCount;

        /// <summary>Unicode scalar values — the unit of the rope's codepoint index.</summary>
        public int CodepointCount => codepointCount;

        /// <summary>Logical-line terminators (CR, CRLF and line/paragraph separators, U+001C–U+001E).</summary>
        public int SeparatorCount => separatorCount;

        /// <summary><see cref="TextScanFlags"/> summary of the block.</summary>
        public uint Flags => flags;

        /// <summary>First scalar of the block, or -1 when empty (for cross-block pair tests).</summary>
        public int FirstCodepoint => firstCodepoint;

        /// <summary>Last scalar of the block, or -1 when empty.</summary>
        public int LastCodepoint => lastCodepoint;

        /// <summary>True when the block holds no characters.</summary>
        public bool IsEmpty => charCount == 0;

        /// <summary>True when the block's last scalar is a line separator (O(1), any profile).</summary>
        public bool EndsWithSeparator => IsSeparator(lastCodepoint);

        /// <summary>True while the block is referenced by a branching rope; mutation must clone instead.</summary>
        public bool IsShared => refCount > 1;

        public void AddRef() => refCount++;

        public void Release()
        {
            // Reaching zero frees nothing here; it only guards against over-release.
            if (refCount <= 0)
                throw new InvalidOperationException("TextBlock released more times than it was referenced.");
            refCount--;
        }

        /// <summary>True for any codepoint counted as a logical-line terminator.</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsSeparator(int cp) =>
            cp == '\n' || cp == '\r' || cp == 0x85 || cp == 0x2029 ||
            (cp >= 0x1C && cp <= 0x1E);

        // -------------------------------------------------------------------- construction

        /// <summary>Clean block backed verbatim by a UTF-8 slice of the source bytes.</summary>
        public static TextBlock FromUtf8(ReadOnlyMemory<byte> slice, in TextScanResult summary)
        {
            var block = new TextBlock { utf8 = slice, isUtf16 = false };
            block.Apply(summary);
            return block;
        }

        /// <summary>Dirty block materialised from text (edit path and test construction).</summary>
        public static TextBlock FromChars(ReadOnlySpan<char> text, ScanProfile profile)
        {
            var block = new TextBlock { isUtf16 = true };
            block.chars = new char[Math.Max(text.Length + MinGap, MinGap)];
            text.CopyTo(block.chars);
            block.gapStart = text.Length;
            block.gapEnd = block.chars.Length;
            // Only the text span is summarised, so gap slots never contribute to the counts.
            block.Apply(TextScan.Summarize(text, profile));
            return block;
        }

        /// <summary>An empty block (edit scratch space and no-file ropes).</summary>
        public static TextBlock Empty(ScanProfile profile) => FromChars(ReadOnlySpan<char>.Empty, profile);

        private void Apply(in TextScanResult summary)
        {
            charCount = summary.chars;
            codepointCount = summary.codepoints;
            separatorCount = summary.separators;
            flags = summary.flags;
            firstCodepoint = summary.firstCodepoint;
            lastCodepoint = summary.lastCodepoint;
        }

        /// <summary>Recomputes the summary after in-place mutation (dirty blocks only).</summary>
        public void Resummarize(ScanProfile profile)
        {
            if (!isUtf16)
            {
                Apply(TextScan.Summarize(utf8.Span, profile));
                return;
            }

            // The two runs are scanned separately because the gap slots between them are stale;
            // the results are merged by Combine.
            var before = TextScan.Summarize(chars.AsSpan(0, gapStart), profile);
            var after = TextScan.Summarize(chars.AsSpan(gapEnd, chars.Length - gapEnd), profile);
            Apply(TextScanResult.Combine(before, after));
        }

        /// <summary>Unshared UTF-16 copy of the block with the same summary, for copy-on-write edits.</summary>
        public TextBlock CloneForWrite()
        {
            // The summary is copied rather than rescanned because the content is identical;
            // refCount starts at 1, so the copy is unshared.
            var copy = new TextBlock
            {
                isUtf16 = true,
                charCount = charCount,
                codepointCount = codepointCount,
                separatorCount = separatorCount,
                flags = flags,
                firstCodepoint = firstCodepoint,
                lastCodepoint = lastCodepoint
            };
            copy.chars = new char[Math.Max(charCount + MinGap, MinGap)];
            CopyChars(0, charCount, copy.chars);
            copy.gapStart = charCount;
            copy.gapEnd = copy.chars.Length;
            return copy;
        }

        // -------------------------------------------------------------------- extraction

        /// <summary>
        /// Copies up to <paramref name="destination"/>.Length characters starting at logical
        /// UTF-16 index <paramref name="start"/>; returns the count written.
        /// </summary>
        public int CopyChars(int start, int count, Span<char> destination)
        {
            // The unsigned compare rejects negative start and start > charCount at once; start ==
            // charCount is allowed and yields 0.
            if ((uint)start > (uint)charCount) throw new ArgumentOutOfRangeException(nameof(start));
            if (count < 0) throw new ArgumentOutOfRangeException(nameof(count));
            // The count saturates to the remaining characters and to the destination length
            // instead of throwing.
            if (start + count > charCount) count = charCount - start;
            if (count > destination.Length) count = destination.Length;
            if (count == 0) return 0;

            if (!isUtf16)
                return TextScan.DecodeUtf8(utf8.Span, start, destination.Slice(0, count));

            int end = start + count;
            int written = 0;
            if (start < gapStart)
            {
                int pre = Math.Min(gapStart - start, count);
                chars.AsSpan(start, pre).CopyTo(destination);
                written += pre;
            }

            if (end > gapStart)
            {
                // Maps the logical position to its physical slot past the gap. E.g. gapStart 5,
                // gapEnd 69, start 3, count 4: pre copies logical 3–4, then postStart = 69 and
                // postLen = 2.
                int postStart = Math.Max(start, gapStart) - gapStart + gapEnd;
                int postLen = end - Math.Max(start, gapStart);
                chars.AsSpan(postStart, postLen).CopyTo(destination.Slice(written));
                written += postLen;
            }

            return written;
        }

        /// <summary>Contiguous view of the block's characters (decoded into the caller's scratch span when needed).</summary>
        public ReadOnlySpan<char> Chars(Span<char> scratch)
        {
            if (isUtf16)
            {
                // Zero-copy view when the gap sits at either end; otherwise the scratch span must
                // hold at least charCount chars or the Slice below throws.
                if (gapStart == charCount) return chars.AsSpan(0, charCount);
                if (gapStart == 0) return chars.AsSpan(gapEnd, charCount);
            }

            CopyChars(0, charCount, scratch);
            return scratch.Slice(0, charCount);
        }

        /// <summary>The UTF-16 code unit at a 0-based logical index (O(1), no allocation).</summary>
        public char CharAt(int index)
        {
            if ((uint)index >= (uint)charCount) throw new ArgumentOutOfRangeException(nameof(index));
            if (isUtf16)
                return chars[index < gapStart ? index : index + (gapEnd - gapStart)];

            Span<char> one = stackalloc char[1];
            TextScan.DecodeUtf8(utf8.Span, index, one);
            return one[0];
        }

        /// <summary>The scalar starting at the 0-based codepoint index, as a full-profile codepoint (surrogate-decoded).</summary>
        public int CodepointAt(int cpIndex)
        {
            if ((uint)cpIndex >= (uint)codepointCount) throw new ArgumentOutOfRangeException(nameof(cpIndex));
            int charIndex = CodepointToCharIndex(cpIndex);
            char hi = CharAt(charIndex);
            // A high surrogate in the last slot cannot start a pair.
            if (char.IsHighSurrogate(hi) && charIndex + 1 < charCount)
            {
                char lo = CharAt(charIndex + 1);
                if (char.IsLowSurrogate(lo))
                    return char.ConvertToUtf32(hi, lo);
            }

            // A lone surrogate is reported as U+FFFD, never as a raw surrogate.
            return char.IsSurrogate(hi) ? '\uFFFD' : hi;
        }

        /// <summary>Logical UTF-16 index of the codepoint at <paramref name="cpIndex"/> (scans from the start for dirty blocks).</summary>
        public int CodepointToCharIndex(int cpIndex)
        {
            if ((uint)cpIndex > (uint)codepointCount) throw new ArgumentOutOfRangeException(nameof(cpIndex));

            // One unit per scalar is the identity.
            if (charCount == codepointCount) return cpIndex;
            if (cpIndex == 0) return 0;
            if (cpIndex == codepointCount) return charCount;

            if (!isUtf16)
                return TextScan.Utf8CharsForCodepoints(utf8.Span, cpIndex);

            int remaining = cpIndex;
            int logical = 0;
            while (logical < gapStart && remaining > 0)
            {
                // The pair test is bounded by gapStart, so a high surrogate before the gap and a
                // low one after it count as two codepoints.
                logical += IsPairAt(logical, gapStart) ? 2 : 1;
                remaining--;
            }

            if (remaining == 0) return logical; // in the pre run or exactly at the gap start

            // Resumes the count at the first physical slot after the gap once the pre run is used
            // up.
            int physical = logical >= gapStart ? logical + (gapEnd - gapStart) : gapEnd;
            while (physical < chars.Length && remaining > 0)
            {
                physical += IsPairAt(physical, chars.Length) ? 2 : 1;
                remaining--;
            }

            // Converts the physical slot back to a logical index by removing the gap's width.
            return physical - (gapEnd - gapStart);
        }

        /// <summary>Logical index of the first codepoint boundary at or after the given character (saturates).</summary>
        public int CharToCodepointIndex(int charIndex)
        {
            if ((uint)charIndex > (uint)charCount) throw new ArgumentOutOfRangeException(nameof(charIndex));
            if (charCount == codepointCount) return charIndex;
            if (charIndex == 0) return 0;
            if (charIndex == charCount) return codepointCount;
            if (!isUtf16)
                return TextScan.Utf8CodepointsForChars(utf8.Span, charIndex);

            // The count of scalars STARTING before the boundary — a pair still counts when only its
            // leading half lies in the prefix.
            return CountCodepoints(0, charIndex);
        }

        /// <summary>Codepoint count of the character range <c>[start, start+count)</c>, exact per profile.</summary>
        public int CountCodepoints(int start, int count)
        {
            // Returns 0 for empty or negative counts without checking start.
            if (count <= 0) return 0;

            // A block where every character is a codepoint needs no decoding or surrogate scanning.
            if (charCount == codepointCount) return count;

            // The range count is the difference of two prefix counts.
            if (!isUtf16)
                return TextScan.Utf8CodepointsForChars(utf8.Span, start + count) -
                       TextScan.Utf8CodepointsForChars(utf8.Span, start);

            int pairs = 0;
            int end = start + count;
            int i = start;
            // A pair starting just before end is counted whole, so i may step one past end.
            int hi = Math.Min(end, gapStart);
            while (i < hi)
            {
                i += IsPairAt(i, gapStart) ? 2 : 1;
                pairs++;
            }

            if (i < end)
            {
                int shift = gapEnd - gapStart;
                int phys = i + shift;
                int physEnd = end + shift;
                while (phys < physEnd)
                {
                    phys += IsPairAt(phys, chars.Length) ? 2 : 1;
                    pairs++;
                }
            }

            return pairs;
        }

        /// <summary>Character index just after the <paramref name="k"/>-th separator; counts a CRLF pair as one terminator.</summary>
        public static int CharIndexAfterSeparator(ReadOnlySpan<char> text, int k)
        {
            // k is 0-based and a CRLF counts once. For "a\r\nb\nc": k=0 gives 3, k=1 gives 5, and
            // any larger k gives the text length 6.
            int seen = 0;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (IsSeparator(c))
                {
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
                    if (seen == k) return i + 1;
                    seen++;
                }
            }

            return text.Length;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool IsPairAt(int physical, int bound) =>
            char.IsHighSurrogate(chars[physical]) && physical + 1 < bound && char.IsLowSurrogate(chars[physical + 1]);

        // -------------------------------------------------------------------- materialisation

        /// <summary>
        /// Converts a clean (UTF-8-backed) block to a dirty UTF-16 gap buffer that an edit may
        /// then mutate. The source slice is dropped.
        /// </summary>
        public void EnsureUtf16()
        {
            if (isUtf16) return;
            // The decoded text fills the front of the array, leaving the gap at the end.
            var arr = new char[Math.Max(charCount + MinGap, MinGap)];
            TextScan.DecodeUtf8(utf8.Span, 0, arr.AsSpan(0, charCount));
            chars = arr;
            gapStart = charCount;
            gapEnd = arr.Length;
            // Dropping the slice stops the block from retaining the source bytes; isUtf16 flips
            // last, after chars is ready.
            utf8 = default;
            isUtf16 = true;
        }

        /// <summary>Plain insertion (rope-level split/replace handle the general cases).</summary>
        public void Insert(int charPosition, ReadOnlySpan<char> text, ScanProfile profile)
        {
            // The shared check comes first, so a shared clean block is never converted.
            ThrowIfShared();
            EnsureUtf16();
            if ((uint)charPosition > (uint)charCount) throw new ArgumentOutOfRangeException(nameof(charPosition));
            if (text.Length == 0) return;
            // Growth keeps the gap's position, so the gap is moved only afterwards into the grown
            // array.
            EnsureCapacity(charCount + text.Length);
            MoveGap(charPosition);
            text.CopyTo(chars.AsSpan(gapStart));
            gapStart += text.Length;
            Resummarize(profile);
        }

        /// <summary>Deletes <paramref name="count"/> logical characters starting at <paramref name="charPosition"/>.</summary>
        public void Delete(int charPosition, int count, ScanProfile profile)
        {
            ThrowIfShared();
            EnsureUtf16();
            if ((uint)charPosition > (uint)charCount) throw new ArgumentOutOfRangeException(nameof(charPosition));
            if (count < 0 || charPosition + count > charCount) throw new ArgumentOutOfRangeException(nameof(count));
            if (count == 0) return;
            MoveGap(charPosition);
            // Deletion only widens the gap over the characters to its right; no data moves.
            gapEnd += count; // characters right of the gap are consumed
            Resummarize(profile);
        }

        /// <summary>Splits the block at the given logical character position into a new block.</summary>
        public TextBlock SplitOff(int charPosition, ScanProfile profile)
        {
            ThrowIfShared();
            EnsureUtf16();
            if ((uint)charPosition > (uint)charCount) throw new ArgumentOutOfRangeException(nameof(charPosition));

            int tailLen = charCount - charPosition;
            var tail = new TextBlock { isUtf16 = true };
            tail.chars = new char[Math.Max(tailLen + MinGap, MinGap)];
            // The tail is copied out before the gap is moved, because the truncation below
            // discards everything after charPosition.
            CopyChars(charPosition, tailLen, tail.chars);
            tail.gapStart = tailLen;
            tail.gapEnd = tail.chars.Length;
            tail.Resummarize(profile);

            MoveGap(charPosition);
            // Extends the gap to the array end, dropping the right-hand run that now lives in the
            // tail.
            gapEnd = chars.Length;
            Resummarize(profile);
            return tail;
        }

        /// <summary>Appends another block's contents to this one (the caller owns sizing).</summary>
        public void Append(TextBlock next, ScanProfile profile)
        {
            ThrowIfShared();
            // An empty block returns before EnsureUtf16, so a clean block stays clean; next is
            // only read, never released.
            if (next.charCount == 0) return;
            EnsureUtf16();
            EnsureCapacity(charCount + next.charCount);
            // With the gap at the end, the appended text lands after all existing content.
            MoveGap(charCount);
            next.CopyChars(0, next.charCount, chars.AsSpan(gapStart));
            gapStart += next.charCount;
            Resummarize(profile);
        }

        // -------------------------------------------------------------------- internals

        private void ThrowIfShared()
        {
            if (IsShared)
                throw new InvalidOperationException("A shared TextBlock cannot be mutated; clone it first.");
        }

        /// <summary>Moves the gap so it starts at <paramref name="charPosition"/> (UTF-16 blocks only).</summary>
        private void MoveGap(int charPosition)
        {
            if (charPosition == gapStart) return;
            if (charPosition < gapStart)
            {
                // Moving left shifts chars [charPosition, gapStart) to just before gapEnd, so the
                // gap slides left by move slots.
                int move = gapStart - charPosition;
                Array.Copy(chars, charPosition, chars, gapEnd - move, move);
                gapStart = charPosition;
                gapEnd -= move;
            }
            else
            {
                int move = charPosition - gapStart;
                // Moving right pulls move chars from after the gap down to gapStart.
                Array.Copy(chars, gapEnd, chars, gapStart, move);
                gapStart += move;
                gapEnd += move;
            }
        }

        /// <summary>Ensures the gap can absorb at least <paramref name="logical"/> characters in total.</summary>
        private void EnsureCapacity(int logical)
        {
            int gapLen = gapEnd - gapStart;
            int contentLen = chars.Length - gapLen;
            // logical - contentLen is the number of slots still needed; the gap is kept if it
            // already covers them.
            if (logical - contentLen <= gapLen) return;

            // Doubles until at least max(MinGap, newSize/8) slots remain free after the insert.
            // E.g. a 164 array with 100 chars, growing to 300 logical: 164 → 328 (264 < 300) → 656
            // (574 ≥ 300).
            int newSize = Math.Max(chars.Length, MinGap);
            while (newSize - Math.Max(MinGap, newSize / 8) < logical) newSize *= 2;

            var grown = new char[newSize];
            int rightLen = chars.Length - gapEnd;
            if (gapStart > 0) Array.Copy(chars, 0, grown, 0, gapStart);
            // The right run is kept flush with the array end and gapStart is unchanged, so the gap
            // absorbs all new space.
            int newGapEnd = newSize - rightLen;
            if (rightLen > 0) Array.Copy(chars, gapEnd, grown, newGapEnd, rightLen);
            chars = grown;
            gapEnd = newGapEnd;
        }
    }
}
