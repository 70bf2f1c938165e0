// Stand-in for UnityEngine.U2D.SpriteAtlas and SpriteAtlasManager (Unity engine core module); written from
// Unity's documentation and this project's callers, not Unity's code. An atlas is the set of sprites a host adds
// to it; registering it raises atlasRegistered, as a late-bound atlas does when Unity loads it.
using System;
using System.Collections.Generic;

namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        readonly HashSet<Sprite> m_Sprites = new HashSet<Sprite>();

        /// <summary>Stand-in: puts the sprites into the atlas, as packing them in the editor would.</summary>
        public void Add(params Sprite[] sprites)
        {
            foreach (Sprite sprite in sprites) m_Sprites.Add(sprite);
        }

        public bool CanBindTo(Sprite sprite) => sprite != null && m_Sprites.Contains(sprite);
    }

    public static class SpriteAtlasManager
    {
        public static event Action<SpriteAtlas> atlasRegistered;

        /// <summary>Stand-in: the atlas finished loading and registers.</summary>
        public static void Register(SpriteAtlas spriteAtlas) => atlasRegistered?.Invoke(spriteAtlas);
    }
}
