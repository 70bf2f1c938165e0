namespace BelraLix
{
    /// <summary>Line breaking's rules that reach past the breaker.</summary>
    internal static class LineBreaker
    {
        /// <summary>
        /// Whether the code point hangs past a line's end instead of taking room in it: the
        /// space separators that break (not the no-break ones) and tab.
        /// </summary>
        public static bool IsHangingWhitespace(int cp) =>
            cp == ' ' || cp == '\t' || cp == 0x1680 || cp == 0x3000 || cp == 0x205F
            || (cp >= 0x2000 && cp <= 0x200A && cp != 0x2007);
    }
}
