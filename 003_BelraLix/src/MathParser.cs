using System;

namespace BelraLix;

/// <summary>
/// The LaTeX math reader. This build holds only the text-mode character commands a label may use
/// (<c>\textbullet</c>, <c>\textendash</c>, ...); there is no math layout.
/// </summary>
internal static class MathParser
{
    /// <summary>The code point a text-mode character command stands for, or 0 when the name is none.</summary>
    public static int TextCharacter(ReadOnlySpan<char> name)
    {
        switch (name)
        {
            case "textbullet": return 0x2022;
            case "textopenbullet": return 0x25E6;
            case "textendash": return 0x2013;
            case "textemdash": return 0x2014;
            case "textasteriskcentered": return 0x2217;
            case "textperiodcentered": return 0x00B7;
            case "textdagger": return 0x2020;
            case "textdaggerdbl": return 0x2021;
            case "textsection": return 0x00A7;
            case "textparagraph": return 0x00B6;
            case "textbar": return '|';
            case "textbackslash": return '\\';
            case "textasciitilde": return '~';
            case "textless": return '<';
            case "textgreater": return '>';
            case "textdegree": return 0x00B0;
            case "textellipsis":
            case "ldots":
            case "dots": return 0x2026;
            default: return 0;
        }
    }
}
