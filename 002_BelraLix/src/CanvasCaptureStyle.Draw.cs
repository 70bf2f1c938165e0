using System;
using UnityEngine;

namespace BelraLix
{
    internal readonly partial struct CanvasCaptureStyle
    {
        /// <summary>
        /// Same material and textures (by reference), same clip rect, softness and colour space: two draws of equal
        /// style can share one draw call.
        /// </summary>
        public bool Equals(CanvasCaptureStyle other) =>
            ReferenceEquals(Material, other.Material) && ReferenceEquals(texture, other.texture) &&
            ReferenceEquals(alphaTexture, other.alphaTexture) && clip.Equals(other.clip) &&
            softness.Equals(other.softness) && gamma == other.gamma;

        public override bool Equals(object obj) => obj is CanvasCaptureStyle other && Equals(other);

        /// <summary>Instance ids stand for the referenced objects, so equal styles hash the same.</summary>
        public override int GetHashCode() => HashCode.Combine(Id(Material), Id(texture), Id(alphaTexture), clip, softness, gamma);

        /// <summary>
        /// Writes the style into the block a run of draws is recorded with, clearing what an earlier run left in it:
        /// the main and alpha-split textures (a missing one leaves the material's own), the clip rect as xMin, yMin,
        /// xMax, yMax with its softness, the target size as the shader's screen parameters, and whether the vertex
        /// colours are still in gamma space.
        /// </summary>
        internal void Apply(MaterialPropertyBlock properties, int width, int height)
        {
            properties.Clear();
            if (texture != null) properties.SetTexture(CanvasShaderIds.MainTexture, texture);
            if (alphaTexture != null) properties.SetTexture(CanvasShaderIds.AlphaTexture, alphaTexture);
            properties.SetFloat(CanvasShaderIds.ExternalAlpha, alphaTexture != null ? 1f : 0f);
            properties.SetVector(CanvasShaderIds.ClipRect, new Vector4(clip.xMin, clip.yMin, clip.xMax, clip.yMax));
            properties.SetFloat(CanvasShaderIds.MaskSoftnessX, softness.x);
            properties.SetFloat(CanvasShaderIds.MaskSoftnessY, softness.y);
            // Unity's layout of _ScreenParams: width, height, 1 + 1 / width, 1 + 1 / height.
            properties.SetVector(CanvasShaderIds.ScreenParams, new Vector4(width, height, 1f + 1f / width, 1f + 1f / height));
            properties.SetFloat(CanvasShaderIds.VertexColorAlwaysGammaSpace, gamma ? 1f : 0f);
        }

        private static int Id(UnityEngine.Object value) => ReferenceEquals(value, null) ? 0 : value.GetInstanceID();
    }
}
