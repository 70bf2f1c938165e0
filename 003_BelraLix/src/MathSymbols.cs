/*
 * Maps a LaTeX math command name to a symbol. TryLookup asks Character for a code point first and
 * checks the accent list only when that gives 0, so a name comes out as a character, an accent or
 * nothing, never both. For example, "hat" has no code point but is an accent, so TryLookup gives
 * {codepoint 0, isAccent true} and returns true, while "foo" gives {0, false} and returns false.
 */
using System;

namespace BelraLix;

/// <summary>
/// LaTeX math symbols by command name. This build holds the symbols list labels use (bullets, stars,
/// arrows, marks and the Greek letters) and the accents, which have no character of their own.
/// </summary>
internal static class MathSymbols
{
    /// <summary>
    /// Result of a lookup: either codepoint is nonzero and isAccent is false, or codepoint is 0 and
    /// isAccent is true.
    /// </summary>
    public struct Symbol
    {
        public int codepoint;
        public bool isAccent;
    }

    /// <summary>The symbol the command name stands for; false when the name is none.</summary>
    public static bool TryLookup(ReadOnlySpan<char> name, out Symbol symbol)
    {
        // Character's 0 result is the "no character" marker, so no entry there may map to 0.
        int codepoint = Character(name);
        bool accent = codepoint == 0 && IsAccent(name);
        // symbol is assigned on every path, including a miss, where it is {0, false}.
        symbol = new Symbol { codepoint = codepoint, isAccent = accent };
        return codepoint != 0 || accent;
    }

    /// <summary>
    /// Reached only for names that have no character; accents carry no code point.
    /// </summary>
    static bool IsAccent(ReadOnlySpan<char> name) => name switch
    {
        "hat" or "widehat" or "tilde" or "widetilde" or "bar" or "overline" or "vec" or "dot" or "ddot"
            or "acute" or "grave" or "breve" or "check" or "mathring" => true,
        _ => false,
    };

    /// <summary>
    /// A switch on a span against constant strings compares ordinally, so case matters: "S" and "P"
    /// match but "s" and "p" do not. Some names share a code point, such as "square" and "Box", or
    /// "to" and "rightarrow".
    /// </summary>
    static int Character(ReadOnlySpan<char> name)
    {
        switch (name)
        {
            case "bullet": return 0x2219;
            case "cdot": return 0x22C5;
            case "circ": return 0x2218;
            case "ast": return 0x2217;
            case "star": return 0x22C6;
            case "diamond": return 0x22C4;
            case "triangleright": return 0x25B7;
            case "triangleleft": return 0x25C1;
            case "blacktriangleright": return 0x25B6;
            case "square": case "Box": return 0x25A1;
            case "blacksquare": return 0x25A0;
            case "diamondsuit": return 0x2662;
            case "heartsuit": return 0x2661;
            case "spadesuit": return 0x2660;
            case "clubsuit": return 0x2663;
            case "checkmark": return 0x2713;
            case "times": return 0x00D7;
            case "dagger": return 0x2020;
            case "ddagger": return 0x2021;
            case "S": return 0x00A7;
            case "P": return 0x00B6;
            case "to": case "rightarrow": return 0x2192;
            case "leftarrow": return 0x2190;
            case "Rightarrow": return 0x21D2;
            case "Leftarrow": return 0x21D0;
            case "mapsto": return 0x21A6;
            case "infty": return 0x221E;
            case "pm": return 0x00B1;
            case "alpha": return 0x03B1;
            case "beta": return 0x03B2;
            case "gamma": return 0x03B3;
            case "delta": return 0x03B4;
            case "epsilon": return 0x03F5;
            case "varepsilon": return 0x03B5;
            case "zeta": return 0x03B6;
            case "eta": return 0x03B7;
            case "theta": return 0x03B8;
            case "iota": return 0x03B9;
            case "kappa": return 0x03BA;
            case "lambda": return 0x03BB;
            case "mu": return 0x03BC;
            case "nu": return 0x03BD;
            case "xi": return 0x03BE;
            case "pi": return 0x03C0;
            case "rho": return 0x03C1;
            case "sigma": return 0x03C3;
            case "tau": return 0x03C4;
            case "upsilon": return 0x03C5;
            case "phi": return 0x03D5;
            case "varphi": return 0x03C6;
            case "chi": return 0x03C7;
            case "psi": return 0x03C8;
            case "omega": return 0x03C9;
            // An unknown name gives 0, which TryLookup reads as a miss.
            default: return 0;
        }
    }
}
