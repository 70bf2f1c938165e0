using UnityEngine.EventSystems;

namespace BelraLix
{
    /// <summary>
    /// An object that says how the pointer's channels are routed where they hit it or anything under
    /// it: passed to what lies below, received, blocked, or received and blocked. The nearest target
    /// at or above a hit decides; a hit with none above it takes the default profile.
    /// </summary>
    public interface IPointerRoutingTarget
    {
        PointerRoutingProfileRef GetPointerRoutingProfile(PointerEventData pointer);
    }
}
