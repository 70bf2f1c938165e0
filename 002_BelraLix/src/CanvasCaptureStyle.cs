/*
 * Holds the material, textures, clip rectangle, softness and gamma flag of a draw; Batch compares
 * one with the next to decide whether draws may share a call, and applies it to the property block
 * before drawing.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

namespace BelraLix
{
    /// <summary>The draw state a run of batched capture draws shares.</summary>
    internal readonly partial struct CanvasCaptureStyle : IEquatable<CanvasCaptureStyle>
    {
        private readonly Texture texture;
        private readonly Texture alphaTexture;
        private readonly Rect clip;
        private readonly Vector2 softness;
        private readonly bool gamma;
        internal readonly Material Material;

        internal CanvasCaptureStyle(Material material, Texture texture, Texture alphaTexture, Rect clip,
            Vector2 softness, bool gamma)
        {
            Material = material;
            this.texture = texture;
            this.alphaTexture = alphaTexture;
            this.clip = clip;
            this.softness = softness;
            this.gamma = gamma;
        }
    }
}
