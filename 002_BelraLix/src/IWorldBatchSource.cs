using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// A world-space component whose geometry <see cref="WorldBatcher"/> batches: what it writes there, drawn with
    /// its opacity and tint in its sorting position.
    /// </summary>
    public interface IWorldBatchSource
    {
        /// <summary>While true the source is hidden: neither the batcher nor a capture draws it.</summary>
        bool RenderSuppressed { get; }

        /// <summary>Whether the source's geometry casts shadows, so parts outside the view still count.</summary>
        bool CastShadows { get; }

        /// <summary>Multiplies the alpha of every vertex; read clamped to 0..1.</summary>
        float Opacity { get; }

        /// <summary>Multiplies the colour of the vertices of segments written as tinted.</summary>
        Color Tint { get; }

        int SortingLayerID { get; }

        int SortingOrder { get; }
    }
}
