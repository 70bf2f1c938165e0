using System;
using System.Collections.Generic;

namespace BelraLix
{
    /// <summary>
    /// Resolves a text's code points to the fonts of its <see cref="FontStack"/>. Every face of
    /// every family has an id in stack order, 0 being the first family's first face; system
    /// fonts found for fallback take the ids after them. It also holds the scale that matches
    /// mixed fonts' x-height or cap-height.
    /// </summary>
    public sealed class UniTextFontProvider
    {
        private readonly List<UniTextFont> fonts = new List<UniTextFont>();
        private readonly List<int> familyOfFont = new List<int>();
        private readonly FontFamily[] families;
        private readonly UniTextSystemFont systemFallback;
        private FontNormalizeMetric metric;
        private float target;

        public UniTextFontProvider(FontStack stack)
        {
            if (stack == null) throw new ArgumentNullException(nameof(stack));
            families = stack.families ?? Array.Empty<FontFamily>();
            systemFallback = stack.systemFallback;
            for (int family = 0; family < families.Length; family++)
            {
                foreach (UniTextFont font in families[family]?.fonts ?? Array.Empty<UniTextFont>())
                {
                    if (font == null) continue;
                    fonts.Add(font);
                    familyOfFont.Add(family);
                }
            }
        }

        public int FontCount => fonts.Count;

        public UniTextFont GetFont(int fontId) => fonts[fontId];

        /// <summary>The id of the family's regular face (closest to weight 400, upright); 0 when no family has the name.</summary>
        public int TryGetFontIdByFamilyName(string name)
        {
            for (int family = 0; family < families.Length; family++)
            {
                if (families[family] != null && families[family].name == name)
                    return ClosestFace(family, 400, false, -1);
            }
            return 0;
        }

        /// <summary>
        /// The font that draws the code point, starting from the family of fontId: that family's
        /// face closest to weight and slant, then the other families in stack order, then the
        /// system fallback. When none has the glyph the requested family's face is kept.
        /// </summary>
        public int ResolveFont(int codepoint, int fontId, int weight, bool italic)
        {
            if (fonts.Count == 0) throw new InvalidOperationException("The font stack has no font.");
            int requested = (uint)fontId < (uint)fonts.Count ? familyOfFont[fontId] : 0;
            int face = requested >= 0 ? ClosestFace(requested, weight, italic, -1) : fontId;
            if (fonts[face].Runtime.TryGetGlyph(codepoint, out _)) return face;
            for (int family = 0; family < families.Length; family++)
            {
                if (family == requested) continue;
                int other = ClosestFace(family, weight, italic, codepoint);
                if (other >= 0) return other;
            }
            for (int id = 0; id < fonts.Count; id++)
            {
                if (familyOfFont[id] < 0 && fonts[id].Runtime.TryGetGlyph(codepoint, out _)) return id;
            }
            UniTextFont system = systemFallback != null ? systemFallback.Resolve(char.ConvertFromUtf32(codepoint), null) : null;
            if (system == null) return face;
            fonts.Add(system);
            familyOfFont.Add(-1);
            return fonts.Count - 1;
        }

        /// <summary>
        /// The platform's emoji font for a whole emoji cluster: the font of the emoji family (else
        /// any) the system fallback finds for the cluster's text, taking an id after the stack's;
        /// -1 when there is none.
        /// </summary>
        public int ResolveEmojiFont(ReadOnlySpan<int> cluster)
        {
            var text = new System.Text.StringBuilder(cluster.Length * 2);
            foreach (int codepoint in cluster) text.Append(char.ConvertFromUtf32(codepoint));
            UniTextFont system = systemFallback != null ? systemFallback.Resolve(text.ToString(), null, emoji: true) : null;
            if (system == null) return -1;
            int id = fonts.IndexOf(system);
            if (id >= 0) return id;
            fonts.Add(system);
            familyOfFont.Add(-1);
            return fonts.Count - 1;
        }

        // The family's face nearest in weight with the asked slant (slant counts more than any
        // weight gap); with a code point, only faces that have it. -1 when none qualifies.
        private int ClosestFace(int family, int weight, bool italic, int codepoint)
        {
            int best = -1, bestDistance = int.MaxValue;
            for (int id = 0; id < fonts.Count; id++)
            {
                if (familyOfFont[id] != family) continue;
                UniTextFont.Core runtime = fonts[id].Runtime;
                if (codepoint >= 0 && !runtime.TryGetGlyph(codepoint, out _)) continue;
                int distance = Math.Abs(runtime.Weight - weight) + (runtime.IsItalic != italic ? 1000 : 0);
                if (distance < bestDistance)
                {
                    best = id;
                    bestDistance = distance;
                }
            }
            return best;
        }

        /// <summary>
        /// Matches the fonts on a metric: target is the metric over the em every font is scaled
        /// to, 0 takes the first font's. None scales nothing.
        /// </summary>
        public void SetNormalization(FontNormalizeMetric metric, float target)
        {
            this.metric = metric;
            this.target = target;
        }

        /// <summary>The factor the font's glyphs are scaled by so its metric matches the target.</summary>
        public float GetScale(int fontId)
        {
            if (metric == FontNormalizeMetric.None) return 1f;
            float aspect = Aspect(fonts[fontId]);
            float wanted = target > 0f ? target : Aspect(fonts[0]);
            return aspect > 0f && wanted > 0f ? wanted / aspect : 1f;
        }

        private float Aspect(UniTextFont font)
        {
            FaceInfo face = font.FaceInfo;
            float value = metric == FontNormalizeMetric.CapHeight ? face.capLine : face.meanLine;
            return face.unitsPerEm > 0 ? value / face.unitsPerEm : 0f;
        }
    }
}
