using System;
using UnityEngine;

namespace BelraLix
{
    /// <summary>Color tokens of markup values: HTML names and #RGB, #RRGGBB, #RRGGBBAA hex, with or without '#'.</summary>
    public static class ColorParsing
    {
        public static bool TryParse(ReadOnlySpan<char> token, out Color32 color)
        {
            string text = token.Trim().ToString();
            if (ColorUtility.TryParseHtmlString(text, out Color parsed) ||
                (text.Length > 0 && text[0] != '#' && ColorUtility.TryParseHtmlString("#" + text, out parsed)))
            {
                color = parsed;
                return true;
            }
            color = default;
            return false;
        }

        public static string FormatHex(Color32 color) => $"#{color.r:X2}{color.g:X2}{color.b:X2}{color.a:X2}";
    }
}
