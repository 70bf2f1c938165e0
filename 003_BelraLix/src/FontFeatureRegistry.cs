using System;
using System.Collections.Generic;
using HarfBuzzSharp;

namespace BelraLix
{
    /// <summary>
    /// OpenType feature settings by id, so a text range carries an int instead of a string. A
    /// setting is a comma-separated list of HarfBuzz feature strings ("kern 0", "-liga",
    /// "ss01", "kern=0"); a tag and its value may stand apart by a space. Items HarfBuzz cannot
    /// read are left out. Id 0 is the empty setting.
    /// </summary>
    internal static class FontFeatureRegistry
    {
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>(StringComparer.Ordinal);
        private static readonly List<Feature[]> features = new List<Feature[]> { Array.Empty<Feature>() };

        public static int Register(string setting)
        {
            if (string.IsNullOrWhiteSpace(setting)) return 0;
            lock (ids)
            {
                if (ids.TryGetValue(setting, out int id)) return id;
                var parsed = new List<Feature>();
                foreach (string item in setting.Split(','))
                {
                    string text = item.Trim();
                    int space = text.IndexOf(' ');
                    // "kern 0" reads as "kern=0".
                    if (space > 0) text = text.Substring(0, space) + "=" + text.Substring(space + 1).Trim();
                    if (text.Length > 0 && Feature.TryParse(text, out Feature feature)) parsed.Add(feature);
                }
                id = features.Count;
                features.Add(parsed.ToArray());
                ids.Add(setting, id);
                return id;
            }
        }

        public static Feature[] Get(int id)
        {
            lock (ids)
            {
                return (uint)id < (uint)features.Count ? features[id] : Array.Empty<Feature>();
            }
        }
    }
}
