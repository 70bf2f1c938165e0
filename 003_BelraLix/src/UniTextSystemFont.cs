using System;
using System.Collections.Generic;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// A font taken from the fonts installed on the machine: the family, weight and slant asked
    /// for, resolved for a piece of text to a font file that draws it through the system font
    /// backend. Each file found becomes one font asset, kept for later texts.
    /// </summary>
    [CreateAssetMenu(menuName = "BelraLix/UniText/System Font")]
    public sealed class UniTextSystemFont : ScriptableObject
    {
        /// <summary>What to ask the platform's font backend for. An empty family takes any font that draws the text.</summary>
        [Serializable]
        public struct PlatformConfig
        {
            public string family;
            [Range(1, 1000)] public int weight;
            public bool italic;
            /// <summary>The family of the platform's emoji font, asked for whole emoji clusters.</summary>
            public string emojiFamily;
        }

        [SerializeField] private PlatformConfig windows = new PlatformConfig { family = "", weight = 400, emojiFamily = "Segoe UI Emoji" };

        [NonSerialized] private readonly Dictionary<string, UniTextFont> loaded = new Dictionary<string, UniTextFont>(StringComparer.Ordinal);

        public PlatformConfig Windows
        {
            get => windows;
            set => windows = value;
        }

        /// <summary>The installed font that draws the text best (an emoji cluster: of the emoji family), or null when none does.</summary>
        public UniTextFont Resolve(string text, string language, bool emoji = false)
        {
            if (!WindowsFontBackend.TryResolve(text, language, emoji ? windows.emojiFamily : windows.family, windows.weight, windows.italic, out SystemFontSourceMatch match))
                return null;
            lock (loaded)
            {
                if (!loaded.TryGetValue(match.descriptor, out UniTextFont font))
                {
                    font = UniTextFont.CreateFontAsset(FontSource.FromFile(match.descriptor), 0, out _);
                    if (font != null) loaded.Add(match.descriptor, font);
                }
                return font;
            }
        }

        private void OnDestroy()
        {
            lock (loaded)
            {
                foreach (UniTextFont font in loaded.Values) Destroy(font);
                loaded.Clear();
            }
        }
    }
}
