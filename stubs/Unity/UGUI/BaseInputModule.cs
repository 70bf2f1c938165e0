// Stand-in for UnityEngine.EventSystems.BaseInput, BaseInputModule, PointerInputModule and StandaloneInputModule
// (Unity UI package); written from Unity's documentation and this project's callers, not Unity's code. A module on an
// event system's object tells the system when it is enabled or disabled, and the system lets its current module
// process each frame. The base module sends pointer enter and exit as the pointer moves between objects and builds
// the event data; BaseInput hands on the legacy Input, which reads no device in the stand-in, so the standalone
// module has nothing to process.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>What an input module reads input through: the legacy Input, unless a subclass says otherwise.</summary>
    public class BaseInput : UIBehaviour
    {
        public virtual IMECompositionMode imeCompositionMode
        {
            get => Input.imeCompositionMode;
            set => Input.imeCompositionMode = value;
        }

        public virtual Vector2 compositionCursorPos
        {
            get => Input.compositionCursorPos;
            set => Input.compositionCursorPos = value;
        }
    }

    /// <summary>The base of the components that turn input into events for an event system.</summary>
    [RequireComponent(typeof(EventSystem))]
    public abstract class BaseInputModule : UIBehaviour
    {
        protected List<RaycastResult> m_RaycastResultCache = new List<RaycastResult>();

        EventSystem m_EventSystem;
        BaseInput m_DefaultInput;
        AxisEventData m_AxisEventData;
        BaseEventData m_BaseEventData;

        /// <summary>The event system on this object.</summary>
        protected EventSystem eventSystem => m_EventSystem;

        /// <summary>Used in place of the BaseInput on this object when set.</summary>
        public BaseInput inputOverride { get; set; }

        /// <summary>The input the module reads: the override, or the BaseInput on this object (added when there is none).</summary>
        public BaseInput input
        {
            get
            {
                if (inputOverride != null) return inputOverride;
                if (m_DefaultInput == null)
                {
                    foreach (BaseInput candidate in GetComponents<BaseInput>())
                    {
                        // A subclass of BaseInput on the object wins over a plain one.
                        if (candidate != null && candidate.GetType() != typeof(BaseInput))
                        {
                            m_DefaultInput = candidate;
                            break;
                        }
                        if (m_DefaultInput == null) m_DefaultInput = candidate;
                    }
                    if (m_DefaultInput == null) m_DefaultInput = gameObject.AddComponent<BaseInput>();
                }
                return m_DefaultInput;
            }
        }

        /// <summary>Reads the input and sends the events; called by the event system while this is its current module.</summary>
        public abstract void Process();

        /// <summary>Whether this module can work on the platform.</summary>
        public virtual bool IsModuleSupported() => true;

        /// <summary>Whether this module wants to become the current one.</summary>
        public virtual bool ShouldActivateModule() => enabled && gameObject.activeInHierarchy;

        public virtual void ActivateModule() { }

        public virtual void DeactivateModule() { }

        /// <summary>Called every frame on every module of the event system, current or not.</summary>
        public virtual void UpdateModule() { }

        /// <summary>Whether the pointer is over an object the event system hit.</summary>
        public virtual bool IsPointerOverGameObject(int pointerId) => false;

        protected override void OnEnable()
        {
            base.OnEnable();
            m_EventSystem = GetComponent<EventSystem>();
            if (m_EventSystem != null) m_EventSystem.UpdateModules();
        }

        protected override void OnDisable()
        {
            if (m_EventSystem != null) m_EventSystem.UpdateModules();
            base.OnDisable();
        }

        /// <summary>The first hit with an object, or an empty result.</summary>
        protected static RaycastResult FindFirstRaycast(List<RaycastResult> candidates)
        {
            foreach (RaycastResult candidate in candidates)
                if (candidate.gameObject != null) return candidate;
            return new RaycastResult();
        }

        /// <summary>The direction an axis input points, or None inside the dead zone.</summary>
        protected static MoveDirection DetermineMoveDirection(float x, float y) => DetermineMoveDirection(x, y, 0.6f);

        protected static MoveDirection DetermineMoveDirection(float x, float y, float deadZone)
        {
            if (new Vector2(x, y).sqrMagnitude < deadZone * deadZone) return MoveDirection.None;
            if (Mathf.Abs(x) > Mathf.Abs(y)) return x > 0f ? MoveDirection.Right : MoveDirection.Left;
            return y > 0f ? MoveDirection.Up : MoveDirection.Down;
        }

        /// <summary>The nearest object that both are under (either may be it), or null.</summary>
        protected static GameObject FindCommonRoot(GameObject g1, GameObject g2)
        {
            if (g1 == null || g2 == null) return null;
            for (Transform t1 = g1.transform; t1 != null; t1 = t1.parent)
                for (Transform t2 = g2.transform; t2 != null; t2 = t2.parent)
                    if (t1 == t2) return t1.gameObject;
            return null;
        }

        /// <summary>
        /// Moves the pointer's enter target: the objects it leaves, from the old target up to the object both are under,
        /// get pointer exit and leave hovered; the objects it enters, from the new target up to that object, get pointer
        /// enter and join hovered. With no new target every hovered object gets exit. While the target stays, a moving
        /// pointer sends pointer move to the hovered objects.
        /// </summary>
        protected void HandlePointerExitAndEnter(PointerEventData currentPointerData, GameObject newEnterTarget)
        {
            if (newEnterTarget == null || currentPointerData.pointerEnter == null)
            {
                foreach (GameObject hovered in currentPointerData.hovered.ToArray())
                    ExecuteEvents.Execute(hovered, currentPointerData, ExecuteEvents.pointerExitHandler);
                currentPointerData.hovered.Clear();
                if (newEnterTarget == null)
                {
                    currentPointerData.pointerEnter = null;
                    return;
                }
            }

            if (currentPointerData.pointerEnter == newEnterTarget)
            {
                if (currentPointerData.IsPointerMoving())
                    foreach (GameObject hovered in currentPointerData.hovered.ToArray())
                        ExecuteEvents.Execute(hovered, currentPointerData, ExecuteEvents.pointerMoveHandler);
                return;
            }

            GameObject commonRoot = FindCommonRoot(currentPointerData.pointerEnter, newEnterTarget);
            if (currentPointerData.pointerEnter != null)
            {
                for (Transform t = currentPointerData.pointerEnter.transform; t != null; t = t.parent)
                {
                    if (commonRoot != null && commonRoot.transform == t) break;
                    ExecuteEvents.Execute(t.gameObject, currentPointerData, ExecuteEvents.pointerExitHandler);
                    currentPointerData.hovered.Remove(t.gameObject);
                }
            }

            currentPointerData.pointerEnter = newEnterTarget;
            for (Transform t = newEnterTarget.transform; t != null && t.gameObject != commonRoot; t = t.parent)
            {
                ExecuteEvents.Execute(t.gameObject, currentPointerData, ExecuteEvents.pointerEnterHandler);
                if (currentPointerData.IsPointerMoving())
                    ExecuteEvents.Execute(t.gameObject, currentPointerData, ExecuteEvents.pointerMoveHandler);
                currentPointerData.hovered.Add(t.gameObject);
            }
        }

        /// <summary>The module's move event data, reset and filled from the axis input.</summary>
        protected virtual AxisEventData GetAxisEventData(float x, float y, float moveDeadZone)
        {
            if (m_AxisEventData == null) m_AxisEventData = new AxisEventData(eventSystem);
            m_AxisEventData.Reset();
            m_AxisEventData.moveVector = new Vector2(x, y);
            m_AxisEventData.moveDir = DetermineMoveDirection(x, y, moveDeadZone);
            return m_AxisEventData;
        }

        /// <summary>The module's plain event data, reset.</summary>
        protected virtual BaseEventData GetBaseEventData()
        {
            if (m_BaseEventData == null) m_BaseEventData = new BaseEventData(eventSystem);
            m_BaseEventData.Reset();
            return m_BaseEventData;
        }
    }

    /// <summary>The base of the modules that track pointers, each by its id.</summary>
    public abstract class PointerInputModule : BaseInputModule
    {
        public const int kMouseLeftId = -1;
        public const int kMouseRightId = -2;
        public const int kMouseMiddleId = -3;
        public const int kFakeTouchesId = -4;

        protected Dictionary<int, PointerEventData> m_PointerData = new Dictionary<int, PointerEventData>();

        /// <summary>The pointer's event data, made when create is set and there is none; true when it was made.</summary>
        protected bool GetPointerData(int id, out PointerEventData data, bool create)
        {
            if (!m_PointerData.TryGetValue(id, out data) && create)
            {
                data = new PointerEventData(eventSystem) { pointerId = id };
                m_PointerData.Add(id, data);
                return true;
            }
            return false;
        }

        protected void RemovePointerData(PointerEventData data) => m_PointerData.Remove(data.pointerId);

        protected PointerEventData GetLastPointerEventData(int id)
        {
            GetPointerData(id, out PointerEventData data, false);
            return data;
        }

        public override bool IsPointerOverGameObject(int pointerId)
        {
            PointerEventData last = GetLastPointerEventData(pointerId);
            return last != null && last.pointerEnter != null;
        }
    }

    /// <summary>The module for mouse, keyboard and touch through the legacy Input; in the stand-in there is no such input to process.</summary>
    public class StandaloneInputModule : PointerInputModule
    {
        public override void Process() { }
    }
}
