using System;
using UnityEngine;

namespace BelraLix
{
    // Constrains typing to a pattern: '#' any single digit, 'A' any letter, '*'
    // letter or digit; every other character is a literal that is typed past
    // automatically and emitted with the text (phone, card and date masks).
    [Serializable]
    [TypeDescription("Format input against a pattern (phone, card, date)")]
    [TypeGroup("Formatting", 1)]
    public sealed partial class InputMaskBehavior : InputBehavior
    {
        const int StackCharLimit = 512;

        [SerializeField]
        [StateProperty("NotifyChanged")]
        [Tooltip("Mask pattern: '#' digit, 'A' letter, '*' letter or digit; other characters are literals. E.g. (###) ###-####")]
        string pattern = "(###) ###-####";

        protected override void OnEnable()
        {
            editable.InputFilter.Subscribe(Filter, 0);
        }

        protected override void OnDisable()
        {
            editable.InputFilter.Unsubscribe(Filter);
        }

        void Filter(ref InputEdit edit)
        {
            if (edit.Rejected) return;
            if (string.IsNullOrEmpty(pattern)) return;

            ITextDocument document = edit.document;
            int count = document.CodepointCount;
            int start = Mathf.Clamp(edit.insertCodepointIndex, 0, count);
            int removed = Mathf.Clamp(edit.replacedCodepoints, 0, count - start);
            ReadOnlySpan<char> insertion = (edit.text ?? string.Empty).AsSpan();

            // Four scratch regions: the current text, its raw slot content, the
            // merged raw content and the formatted result. Past the limit the whole
            // block comes from the pool and goes straight back.
            int textMax = count * 2;
            // Each codepoint encodes to at most two UTF-16 chars, so count * 2 always holds the
            // current text.
            int mergedMax = textMax + insertion.Length;
            int total = textMax * 2 + mergedMax + pattern.Length;
            char[] rented = null;
            // The stack buffer is always the full limit, so every slice below fits whenever total
            // does.
            Span<char> scratch = total <= StackCharLimit
                ? stackalloc char[StackCharLimit]
                : (rented = ArrayPool<char>.Rent(total));

            // Materialize every codepoint once: each slot char then matches in O(1).
            Span<char> textChars = scratch.Slice(0, textMax);
            int length = 0;
            int prefixCharEnd = -1;
            int removedCharEnd = -1;
            for (int i = 0; i < count; i++)
            {
                // Offsets are taken before codepoint i is encoded, so they fall on codepoint
                // boundaries in textChars.
                if (i == start) prefixCharEnd = length;
                if (i == start + removed) removedCharEnd = length;
                length += UnicodeData.EncodeUtf16(document.GetCodepointAt(i), textChars, length);
            }

            // A range that ends at the end of the text is never reached inside the loop.
            if (prefixCharEnd < 0) prefixCharEnd = length;
            if (removedCharEnd < 0) removedCharEnd = length;

            // Extract the pattern-valid characters, remembering how many raw
            // characters precede the caret and where the removed range ends.
            Span<char> raw = scratch.Slice(textMax, textMax);
            int rawCount = ExtractRaw(textChars.Slice(0, length), raw,
                prefixCharEnd, removedCharEnd, out int rawPrefixLen, out int rawRemovedEnd);

            // Backspace or forward-delete that removed nothing because every slot it
            // would erase is a locked literal (joins like "(208)" + backspace):
            // replay the motion past the literals instead of swallowing the key.
            if (insertion.IsEmpty && removed > 0 && rawRemovedEnd - rawPrefixLen == 0)
            {
                // Moving the raw boundary by one erases the slot char beyond the literals. With
                // "(208) " and backspace on the space, the raw prefix shrinks from 3 to 2,
                // dropping '8'.
                if (edit.Reason == "input.delete.backward" && rawPrefixLen > 0)
                    rawPrefixLen--;
                else if (edit.Reason == "input.delete.forward" && rawRemovedEnd < rawCount)
                    rawRemovedEnd++;
                else if (rawPrefixLen + (rawCount - rawRemovedEnd) > 0)
                {
                    // A plain delete that would change no slot content: swallow the key.
                    if (rented != null) ArrayPool<char>.Return(rented);
                    edit.Rejected = true;
                    return;
                }
            }

            Span<char> merged = scratch.Slice(textMax * 2, mergedMax);
            raw.Slice(0, rawPrefixLen).CopyTo(merged);
            insertion.CopyTo(merged.Slice(rawPrefixLen));
            int suffix = rawCount - rawRemovedEnd;
            raw.Slice(rawRemovedEnd, suffix).CopyTo(merged.Slice(rawPrefixLen + insertion.Length));
            int mergedLength = rawPrefixLen + insertion.Length + suffix;

            // Format writes exactly one char per pattern position, so the result never exceeds
            // pattern.Length.
            Span<char> output = scratch.Slice(textMax * 2 + mergedMax, pattern.Length);
            int outputLength = Format(merged.Slice(0, mergedLength),
                rawPrefixLen + insertion.Length, output, out int outCaret);

            edit.text = outputLength > 0 ? new string(output.Slice(0, outputLength)) : string.Empty;
            // The whole document is replaced with the reformatted text, so the caret is an index
            // into that output.
            edit.insertCodepointIndex = 0;
            edit.replacedCodepoints = count;
            edit.caret = outCaret;

            if (rented != null) ArrayPool<char>.Return(rented);
        }

        // Keeps the text chars that satisfy the pattern's slots, skipping matching
        // literals; reports the raw index at the removed range's start and end.
        int ExtractRaw(ReadOnlySpan<char> text, Span<char> raw, int prefixCharEnd,
            int removedCharEnd, out int rawPrefixLen, out int rawRemovedEnd)
        {
            int t = 0;
            int r = 0;
            rawPrefixLen = -1;
            rawRemovedEnd = -1;
            for (int p = 0; p < pattern.Length && t < text.Length; p++)
            {
                // Checked before consuming text[t], so the index is the raw count at the caret.
                if (rawPrefixLen < 0 && t >= prefixCharEnd) rawPrefixLen = r;
                if (rawRemovedEnd < 0 && t >= removedCharEnd) rawRemovedEnd = r;
                char spec = pattern[p];
                if (IsSlot(spec))
                {
                    // Extraction stops at the first char that fits neither slot nor literal; text
                    // after it is dropped.
                    if (!Matches(text[t], spec)) break;
                    raw[r++] = text[t++];
                }
                else if (text[t] == spec)
                    t++;
                else
                    break;
            }

            if (rawPrefixLen < 0) rawPrefixLen = r;
            if (rawRemovedEnd < 0) rawRemovedEnd = r;
            return r;
        }

        // Fills the pattern with the raw content, stopping at the first slot left
        // without input. Returns the output length; the caret lands after the
        // formatted raw prefix, pulled forward through the literal run that follows it.
        int Format(ReadOnlySpan<char> input, int inputCaret, Span<char> output, out int outCaret)
        {
            int o = 0;
            int i = 0;
            bool inserted = false;
            outCaret = -1;
            for (int p = 0; p < pattern.Length; p++)
            {
                if (outCaret < 0 && i >= inputCaret) outCaret = o;
                char spec = pattern[p];
                if (IsSlot(spec))
                {
                    // Input chars that fit no slot (a letter under '#') are discarded, carrying
                    // the caret past them.
                    while (i < input.Length && !Matches(input[i], spec))
                    {
                        i++;
                        if (outCaret < 0 && i >= inputCaret) outCaret = o;
                    }

                    // Formatting stops at the first slot without input, so the literal run before
                    // it stays. With "208" the pattern "(###) ###-####" gives "(208) ".
                    if (i >= input.Length) break;

                    output[o++] = input[i++];
                    inserted = true;
                    if (outCaret < 0 && i >= inputCaret) outCaret = o;
                }
                else
                {
                    output[o++] = spec;
                    // A typed literal that matches is consumed so it does not shift later slots.
                    if (i < input.Length && input[i] == spec)
                    {
                        i++;
                        if (outCaret < 0 && i >= inputCaret) outCaret = o;
                    }
                }
            }

            // With no slot filled, a leading literal such as "(" is not left behind.
            if (!inserted)
            {
                outCaret = 0;
                return 0;
            }

            if (outCaret < 0) outCaret = o;
            while (outCaret < o && !IsSlot(pattern[outCaret])) outCaret++;
            return o;
        }

        static bool IsSlot(char p)
        {
            return p == '#' || p == 'A' || p == '*';
        }

        static bool Matches(char c, char slot)
        {
            switch (slot)
            {
                // char.IsDigit also accepts non-ASCII decimal digits.
                case '#': return char.IsDigit(c);
                case 'A': return char.IsLetter(c);
                case '*': return char.IsLetterOrDigit(c);
            }
            return false;
        }
    }
}
