using UnityEngine.EventSystems;

namespace BelraLix
{
    /// <summary>
    /// Told that a pointer press landed on this object or on anything under it. The BelraLix input
    /// module sends it to the pressed object and to each of its ancestors, whether or not one of them
    /// takes the press itself, so a container learns of presses inside it (and, by their absence, of
    /// presses outside).
    /// </summary>
    public interface IPressWithinHandler : IEventSystemHandler
    {
        void OnPressWithin(PointerEventData eventData);
    }
}
