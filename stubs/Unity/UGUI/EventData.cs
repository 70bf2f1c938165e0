// Stand-in for UnityEngine.EventSystems.BaseEventData, PointerEventData and AxisEventData (Unity UI package); written
// from Unity's documentation and this project's callers, not Unity's code. They carry what an input module fills in
// for an event and what its handlers read; a handler that uses the event marks it used.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        readonly EventSystem m_EventSystem;

        public BaseEventData(EventSystem eventSystem) => m_EventSystem = eventSystem;

        public bool used { get; private set; }

        public void Use() => used = true;

        /// <summary>Makes the event unused again, for reuse.</summary>
        public void Reset() => used = false;

        /// <summary>The event system's current input module.</summary>
        public BaseInputModule currentInputModule => m_EventSystem != null ? m_EventSystem.currentInputModule : null;

        public GameObject selectedObject
        {
            get => m_EventSystem != null ? m_EventSystem.currentSelectedGameObject : null;
            set { if (m_EventSystem != null) m_EventSystem.SetSelectedGameObject(value, this); }
        }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        /// <summary>The objects the pointer is over and that were sent pointer enter.</summary>
        public List<GameObject> hovered = new List<GameObject>();

        public int pointerId { get; set; }
        public InputButton button { get; set; }
        public Vector2 position { get; set; }
        /// <summary>Pointer movement since the last update.</summary>
        public Vector2 delta { get; set; }
        /// <summary>Where the pointer was pressed.</summary>
        public Vector2 pressPosition { get; set; }
        public Vector2 scrollDelta { get; set; }
        /// <summary>The display the pointer is on.</summary>
        public int displayIndex { get; set; }

        public GameObject pointerEnter { get; set; }
        /// <summary>The object that received pointer down.</summary>
        public GameObject pointerPress { get; set; }
        /// <summary>The object pressed, whether or not it handles pointer down.</summary>
        public GameObject rawPointerPress { get; set; }
        public GameObject pointerDrag { get; set; }

        public RaycastResult pointerCurrentRaycast { get; set; }
        public RaycastResult pointerPressRaycast { get; set; }
        /// <summary>The camera of the raycaster that found the press, null for a screen-space overlay.</summary>
        public Camera pressEventCamera => pointerPressRaycast.module != null ? pointerPressRaycast.module.eventCamera : null;

        public bool eligibleForClick { get; set; }
        public int clickCount { get; set; }
        public float clickTime { get; set; }
        public bool useDragThreshold { get; set; }
        public bool dragging { get; set; }

        public bool IsPointerMoving() => delta.sqrMagnitude > 0f;
    }

    /// <summary>The event data of a move (navigation) event.</summary>
    public class AxisEventData : BaseEventData
    {
        public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }

        /// <summary>The raw input vector.</summary>
        public Vector2 moveVector { get; set; }

        /// <summary>The direction the input points.</summary>
        public MoveDirection moveDir { get; set; }
    }
}
