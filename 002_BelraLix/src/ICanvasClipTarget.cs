using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// What a <see cref="BelraLixRectMask"/> clips, through <see cref="CanvasClipping"/>: it is
    /// handed the clip rect and softness in its root canvas's space, asked to find its clipper
    /// again, and re-culled with its placement in that space when it moved.
    /// </summary>
    public interface ICanvasClipTarget
    {
        void SetClipRect(Rect value, bool validRect);

        void SetClipSoftness(Vector2 softness);

        /// <summary>Finds the clipping mask again.</summary>
        void RecalculateClipping();

        /// <summary>Culls against the clip rect with the given placement (local to root canvas).</summary>
        void Recull(in Matrix4x4 toRoot);
    }
}
