using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// The component a <see cref="CanvasHost"/> draws for: what the host reads to raycast, mask,
    /// cull and set up the canvas, and the rebuild it calls when the component's vertices or
    /// material were dirtied.
    /// </summary>
    public interface ICanvasHostClient
    {
        /// <summary>Whether pointer raycasts hit it.</summary>
        bool RaycastTarget { get; }

        /// <summary>Whether rect masks and stencil masks above it clip it.</summary>
        bool Maskable { get; }

        /// <summary>Inset of the raycast rect from each edge: left, bottom, right, top.</summary>
        Vector4 RaycastPadding { get; }

        /// <summary>Whether a point inside its rect, in its local space, hits it.</summary>
        bool Hit(Vector2 localPoint);

        /// <summary>What it draws, in its local space; culling tests this against the clip rect.</summary>
        Rect DrawBounds { get; }

        /// <summary>The texture it samples, if any.</summary>
        Texture MainTexture { get; }

        /// <summary>The per-vertex channels its shader reads beyond the canvas's defaults.</summary>
        AdditionalCanvasShaderChannels ShaderChannels { get; }

        /// <summary>Rewrites the draw data: the vertices, the material or both, as dirtied.</summary>
        void Rebuild(bool vertices, bool material);
    }
}
