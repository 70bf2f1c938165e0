using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// A world pointer target hit through its own volume instead of its rect: the
    /// WorldPointerRaycaster asks it where a ray enters it.
    /// </summary>
    public interface IWorldPointerVolume : IWorldPointerTarget
    {
        /// <summary>Whether the ray hits the volume; the distance along the ray and the surface normal where it does.</summary>
        bool Raycast(Ray ray, out float distance, out Vector3 normal);
    }
}
