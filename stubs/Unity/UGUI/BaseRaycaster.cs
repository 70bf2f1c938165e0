// Stand-in for UnityEngine.EventSystems.RaycastResult, BaseRaycaster and RaycasterManager (Unity UI package); written
// from Unity's documentation and this project's callers, not Unity's code. A raycaster registers itself with the
// manager while it is enabled, and EventSystem.RaycastAll asks every registered one for the hits under a pointer.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>A hit reported by a raycaster.</summary>
    public struct RaycastResult
    {
        GameObject m_GameObject;

        /// <summary>The object hit.</summary>
        public GameObject gameObject
        {
            get => m_GameObject;
            set => m_GameObject = value;
        }

        /// <summary>The raycaster that reported the hit.</summary>
        public BaseRaycaster module;
        public float distance;
        /// <summary>The hit's place in the list it was added to.</summary>
        public float index;
        /// <summary>Order between hits at the same distance: greater is drawn later, on top.</summary>
        public int depth;
        /// <summary>The sorting group the hit object is in, for 2D objects.</summary>
        public int sortingGroupID;
        public int sortingGroupOrder;
        public int sortingLayer;
        public int sortingOrder;
        public Vector3 worldPosition;
        public Vector3 worldNormal;
        /// <summary>The screen position the raycast came from.</summary>
        public Vector2 screenPosition;
        public int displayIndex;

        /// <summary>Whether the hit has a raycaster and an object.</summary>
        public bool isValid => module != null && gameObject != null;

        public void Clear() => this = default;
    }

    /// <summary>The base of the components that find what a pointer is over.</summary>
    public abstract class BaseRaycaster : UIBehaviour
    {
        /// <summary>Adds the hits under the pointer to the list.</summary>
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);

        /// <summary>The camera the rays come from; null where there is none (an overlay canvas).</summary>
        public abstract Camera eventCamera { get; }

        /// <summary>Priority by sort order; the lowest unless a raycaster says otherwise.</summary>
        public virtual int sortOrderPriority => int.MinValue;

        /// <summary>Priority by render order; the lowest unless a raycaster says otherwise.</summary>
        public virtual int renderOrderPriority => int.MinValue;

        /// <summary>The topmost active raycaster above this one in the hierarchy, or this one.</summary>
        public BaseRaycaster rootRaycaster
        {
            get
            {
                BaseRaycaster[] raycasters = GetComponentsInParent<BaseRaycaster>();
                return raycasters.Length > 0 ? raycasters[raycasters.Length - 1] : this;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            RaycasterManager.AddRaycaster(this);
        }

        protected override void OnDisable()
        {
            RaycasterManager.RemoveRaycaster(this);
            base.OnDisable();
        }
    }

    /// <summary>Keeps the raycasters the event system raycasts with: each registers while it is enabled.</summary>
    public static class RaycasterManager
    {
        static readonly List<BaseRaycaster> s_Raycasters = new List<BaseRaycaster>();

        internal static void AddRaycaster(BaseRaycaster raycaster)
        {
            if (!s_Raycasters.Contains(raycaster)) s_Raycasters.Add(raycaster);
        }

        internal static void RemoveRaycaster(BaseRaycaster raycaster) => s_Raycasters.Remove(raycaster);

        /// <summary>The registered raycasters, in the order they were enabled.</summary>
        public static List<BaseRaycaster> GetRaycasters() => s_Raycasters;
    }
}
