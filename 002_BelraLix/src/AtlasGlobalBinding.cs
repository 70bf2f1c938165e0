using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// Binds the pages an atlas publishes to a global shader texture and its texel size, as
    /// Unity's _TexelSize properties hold it: 1 / width, 1 / height, width, height.
    /// </summary>
    internal sealed class AtlasGlobalBinding
    {
        private readonly int textureId;
        private readonly int texelSizeId;

        public AtlasGlobalBinding(int textureId, int texelSizeId)
        {
            this.textureId = textureId;
            this.texelSizeId = texelSizeId;
        }

        // Removing before adding keeps one subscription however often it is called.
        public void EnsureSubscription<TEntry>(GpuAtlas<TEntry> atlas) where TEntry : struct, IGpuAtlasEntry
        {
            atlas.Published -= Bind;
            atlas.Published += Bind;
            Bind(atlas.PublishedTexture);
        }

        private void Bind(Texture texture)
        {
            Shader.SetGlobalTexture(textureId, texture);
            Shader.SetGlobalVector(texelSizeId, texture == null ? Vector4.zero
                : new Vector4(1f / texture.width, 1f / texture.height, texture.width, texture.height));
        }
    }
}
