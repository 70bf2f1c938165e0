/*
 * Turns drags and taps on a selection handle into callbacks, reporting screen positions corrected
 * by where the handle was grabbed.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace BelraLix
{
    [AddComponentMenu("")]
    internal sealed class SelectionHandleDragger : MonoBehaviour,
        IDragHandler, IBeginDragHandler, IEndDragHandler, IPointerClickHandler
    {
        public System.Action<Vector2> onDragged;
        public System.Action<Vector2> onDragStarted;
        public System.Action onDragEnded;
        public System.Action onTapped;

        Vector2 grabOffset;

        public bool IsDragging { get; private set; }

        void IBeginDragHandler.OnBeginDrag(PointerEventData eventData)
        {
            IsDragging = true;
            var handleScreenPos = RectTransformUtility.WorldToScreenPoint(eventData.pressEventCamera, transform.position);
            // The offset is stored once per drag and added to every reported position, so the
            // handle keeps its grab point instead of jumping to the pointer.
            grabOffset = handleScreenPos - eventData.pressPosition;
            onDragStarted?.Invoke(eventData.position + grabOffset);
        }

        void IDragHandler.OnDrag(PointerEventData eventData)
        {
            onDragged?.Invoke(eventData.position + grabOffset);
        }

        void IEndDragHandler.OnEndDrag(PointerEventData eventData)
        {
            IsDragging = false;
            onDragEnded?.Invoke();
        }

        /// <summary>
        /// Clears the flag if the handle is disabled mid-drag; onDragEnded is not invoked here.
        /// </summary>
        void OnDisable() { IsDragging = false; }

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            // A click released at the end of a drag is not reported as a tap.
            if (eventData.dragging)
                return;

            onTapped?.Invoke();
        }
    }
}
