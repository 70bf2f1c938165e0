using UnityEngine;
using UnityEngine.EventSystems;

namespace BelraLix
{
    /// <summary>
    /// Added to a text while it has interactive modifiers: takes the event system's pointer events on
    /// the text and hands them to its <see cref="UniTextInteractions"/>.
    /// </summary>
    [DisallowMultipleComponent]
    [AddComponentMenu("")]
    public sealed class UniTextPointerRouter : MonoBehaviour, IPointerEnterHandler, IPointerMoveHandler, IPointerExitHandler,
        IPointerDownHandler, IPointerUpHandler
    {
        private UniTextInteractions Interactions => TryGetComponent(out UniText text) && UniTextInteractions.TryGet(text, out UniTextInteractions interactions)
            ? interactions : null;

        public void OnPointerEnter(PointerEventData eventData) => Interactions?.PointerMoved(eventData);

        public void OnPointerMove(PointerEventData eventData) => Interactions?.PointerMoved(eventData);

        public void OnPointerExit(PointerEventData eventData) => Interactions?.PointerExited();

        public void OnPointerDown(PointerEventData eventData) => Interactions?.PointerDown(eventData);

        public void OnPointerUp(PointerEventData eventData) => Interactions?.PointerUp(eventData);
    }
}
