// Stand-in for UnityEngine.ColorUtility (Unity engine core module); written from Unity's documentation and this
// project's callers, not Unity's code. #RGB, #RGBA, #RRGGBB and #RRGGBBAA, and the colour names Unity's
// documentation lists.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class ColorUtility
    {
        static readonly Dictionary<string, Color32> s_Names = new Dictionary<string, Color32>(StringComparer.OrdinalIgnoreCase)
        {
            ["red"] = new Color32(255, 0, 0, 255), ["cyan"] = new Color32(0, 255, 255, 255),
            ["blue"] = new Color32(0, 0, 255, 255), ["darkblue"] = new Color32(0, 0, 160, 255),
            ["lightblue"] = new Color32(173, 216, 230, 255), ["purple"] = new Color32(128, 0, 128, 255),
            ["yellow"] = new Color32(255, 255, 0, 255), ["lime"] = new Color32(0, 255, 0, 255),
            ["fuchsia"] = new Color32(255, 0, 255, 255), ["white"] = new Color32(255, 255, 255, 255),
            ["silver"] = new Color32(192, 192, 192, 255), ["grey"] = new Color32(128, 128, 128, 255),
            ["black"] = new Color32(0, 0, 0, 255), ["orange"] = new Color32(255, 165, 0, 255),
            ["brown"] = new Color32(165, 42, 42, 255), ["maroon"] = new Color32(128, 0, 0, 255),
            ["green"] = new Color32(0, 128, 0, 255), ["olive"] = new Color32(128, 128, 0, 255),
            ["navy"] = new Color32(0, 0, 128, 255), ["teal"] = new Color32(0, 128, 128, 255),
            ["aqua"] = new Color32(0, 255, 255, 255), ["magenta"] = new Color32(255, 0, 255, 255),
        };

        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = new Color(1f, 1f, 1f, 1f);
            if (string.IsNullOrEmpty(htmlString)) return false;
            if (htmlString[0] != '#')
            {
                if (!s_Names.TryGetValue(htmlString, out Color32 named)) return false;
                color = named;
                return true;
            }
            string hex = htmlString.Substring(1);
            bool shorthand = hex.Length == 3 || hex.Length == 4;
            if (!shorthand && hex.Length != 6 && hex.Length != 8) return false;
            var channels = new byte[] { 255, 255, 255, 255 };
            int count = shorthand ? hex.Length : hex.Length / 2;
            for (int i = 0; i < count; i++)
            {
                string digits = shorthand ? new string(hex[i], 2) : hex.Substring(2 * i, 2);
                if (!byte.TryParse(digits, System.Globalization.NumberStyles.HexNumber, null, out channels[i])) return false;
            }
            color = new Color32(channels[0], channels[1], channels[2], channels[3]);
            return true;
        }
    }
}
