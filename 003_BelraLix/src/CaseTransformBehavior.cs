/*
 * Changes the case of inserted text as it is typed into an editable field. While enabled, Filter
 * sits in the field's input filter chain; it skips rejected or empty edits and replaces the edit's
 * text with Map's result. For title case, Filter first checks whether the insertion starts a word.
 * Map then case-maps each code point into a buffer, re-encodes it and returns the original string
 * when nothing changed.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace BelraLix
{
    /// <summary>
    /// Changes the letter case of the inserted text.
    /// </summary>
    [Serializable]
    [TypeDescription("Force input to upper / lower / title case as you type")]
    [TypeGroup("Formatting", 1)]
    public sealed partial class CaseTransformBehavior : InputBehavior
    {
        [FormerlySerializedAs("letterCase")]
        [SerializeField, StateProperty(nameof(NotifyChanged))]
        [Tooltip("Case applied to every inserted character.")]
        private LetterCase @case;

        private const int StackCharLimit = 256;

        protected override void OnEnable()
        {
            editable.InputFilter.Subscribe(Filter, 0);
        }

        protected override void OnDisable()
        {
            editable.InputFilter.Unsubscribe(Filter);
        }

        private void Filter(ref InputEdit edit)
        {
            if (edit.Rejected || string.IsNullOrEmpty(edit.text)) return;
            // A title-case insertion starts a word at the document start or after a non-letter,
            // non-digit; typing "ab" after a space gives "Ab", after "x" keeps "ab".
            bool boundary = @case == LetterCase.Title
                && (edit.insertCodepointIndex == 0
                    || IsWordBoundary(edit.document.GetCodepointAt(edit.insertCodepointIndex - 1)));
            edit.text = Map(edit.text, @case, boundary);
        }

        private static string Map(string text, LetterCase letterCase, bool boundary)
        {
            ReadOnlySpan<char> source = text.AsSpan();
            char[] rented = null;
            // Twice the input length leaves room for a mapped code point needing a surrogate pair,
            // so inputs up to 128 chars use the stack buffer and longer ones rent a pooled array.
            Span<char> destination = source.Length * 2 <= StackCharLimit
                ? stackalloc char[StackCharLimit]
                : (rented = ArrayPool<char>.Rent(source.Length * 2));
            int length = 0;
            bool changed = false;
            for (int i = 0; i < source.Length;)
            {
                int cp = (int)UnicodeData.DecodeAt(source, i, out int advance);
                int transformed;
                switch (letterCase)
                {
                    case LetterCase.Upper: transformed = UnicodeData.GetSimpleUppercase(cp); break;
                    case LetterCase.Lower: transformed = UnicodeData.GetSimpleLowercase(cp); break;
                    default: transformed = boundary ? UnicodeData.GetSimpleTitlecase(cp) : cp; break;
                }
                // The next boundary comes from the original code point, so "a b" becomes "A B".
                if (letterCase == LetterCase.Title) boundary = IsWordBoundary(cp);
                changed |= transformed != cp;
                length += UnicodeData.EncodeUtf16(transformed, destination, length);
                i += advance;
            }
            string result = changed ? new string(destination.Slice(0, length)) : text;
            if (rented != null) ArrayPool<char>.Return(rented);
            return result;
        }

        /// <summary>
        /// Digits count as word characters, so "3d" stays "3d" in title case.
        /// </summary>
        private static bool IsWordBoundary(int cp) => !UnicodeData.IsLetter(cp) && cp is < '0' or > '9';
    }
}
