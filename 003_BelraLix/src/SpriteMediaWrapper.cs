/*
 * Makes and fills the Image for one inline sprite. TryCreate builds a child under the owner's
 * render root and keeps its RectTransform as the instance; ApplyContent then copies the sprite,
 * color and aspect fields into that Image, so it needs a TryCreate that returned true.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BelraLix
{
    /// <summary>An inline sprite's instance: an <see cref="Image"/> under the text's render root showing the sprite.</summary>
    public sealed class SpriteMediaWrapper : MediaWrapper
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool preserveAspect;

        Image image;

        protected override bool TryCreate()
        {
            // Without a sprite, nothing is created and false is returned.
            if (sprite == null) return false;
            var go = new GameObject("Sprite " + sprite.name, typeof(RectTransform));
            go.transform.SetParent(owner.RenderRoot, false);
            image = go.AddComponent<Image>();
            // The image takes no part in Unity UI raycasts.
            image.raycastTarget = false;
            instance = (RectTransform)go.transform;
            return true;
        }

        protected override void ApplyContent()
        {
            image.sprite = sprite;
            image.color = color;
            image.preserveAspect = preserveAspect;
        }
    }
}
