/*
 * Resolves text to a SystemFontSourceMatch through WindowsSystemFontNative for a language, family,
 * weight and italic request. TryResolve wraps the whole string as a one-entry batch using pooled
 * arrays; TryResolveBatch forwards after rejecting empty text or a non-positive count.
 */
using System.Buffers;
using Unity.Mathematics;

namespace BelraLix
{
    internal static class WindowsFontBackend
    {
        /// <summary>
        /// Succeeds only when the native call succeeds and the single match has a non-empty
        /// descriptor; otherwise match stays default. Rented arrays may be longer than asked; only
        /// offsets[0..1] and matches[0] are used, and both return to the pool in finally, even on
        /// exceptions.
        /// </summary>
        internal static bool TryResolve(
            string text,
            string language,
            string family,
            int requestWeight,
            bool requestItalic,
            out SystemFontSourceMatch match)
        {
            match = default;
            if (string.IsNullOrEmpty(text))
                return false;

            int[] offsets = ArrayPool<int>.Rent(2);
            var matches = ArrayPool<SystemFontSourceMatch>.Rent(1);
            try
            {
                offsets[0] = 0;
                offsets[1] = text.Length;
                if (!WindowsSystemFontNative.TryResolveBatch(
                        text,
                        offsets,
                        1,
                        language,
                        family,
                        requestWeight,
                        requestItalic,
                        matches)
                    || string.IsNullOrEmpty(matches[0].descriptor))
                {
                    return false;
                }

                match = matches[0];
                return true;
            }
            finally
            {
                ArrayPool<int>.Return(offsets);
                ArrayPool<SystemFontSourceMatch>.Return(matches);
            }
        }

        internal static bool TryResolveBatch(
            string text,
            int[] offsets,
            int count,
            string language,
            string family,
            int requestWeight,
            bool requestItalic,
            SystemFontSourceMatch[] matches)
        {
            return !string.IsNullOrEmpty(text)
                && count > 0
                && WindowsSystemFontNative.TryResolveBatch(
                    text,
                    offsets,
                    count,
                    language,
                    family,
                    requestWeight,
                    requestItalic,
                    matches);
        }

        internal static void Shutdown()
        {
            WindowsSystemFontNative.Shutdown();
        }
    }
}
