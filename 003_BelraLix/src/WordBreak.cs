/*
 * Two byte enums for word segmentation: a per-character property named after the Unicode
 * word-break property values, and a coarse class of word, whitespace or punctuation.
 */
namespace BelraLix
{
    internal enum WordBreakProperty : byte
    {
        /// <summary>
        /// Zero, so a default-initialized value reads as Other.
        /// </summary>
        Other = 0,
        CR = 1,
        LF = 2,
        Newline = 3,
        Extend = 4,
        ZWJ = 5,
        Regional_Indicator = 6,
        Format = 7,
        Katakana = 8,
        Hebrew_Letter = 9,
        ALetter = 10,
        Single_Quote = 11,
        Double_Quote = 12,
        MidNumLet = 13,
        MidLetter = 14,
        MidNum = 15,
        Numeric = 16,
        ExtendNumLet = 17,
        WSegSpace = 18,
    }

    internal enum WordCharClass : byte
    {
        Word = 0,
        Whitespace = 1,
        Punctuation = 2,
    }
}
