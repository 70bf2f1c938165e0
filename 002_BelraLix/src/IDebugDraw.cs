using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// Draws debug lines and boxes given in world space, for one frame at a time: each
    /// implementation has its own way to begin a frame, and <see cref="End"/> ends it.
    /// </summary>
    public interface IDebugDraw
    {
        void Line(Vector3 a, Vector3 b, Color color, float thickness);

        /// <summary>A quad through its four corners, filled or outlined.</summary>
        void Box(Vector3 bl, Vector3 br, Vector3 tr, Vector3 tl, Color color, bool filled);

        void End();
    }
}
