// Stand-in for UnityEngine.EventSystems.EventSystem (Unity UI package); written from Unity's documentation and this
// project's callers, not Unity's code. The enabled event systems are listed, the first being current. The current one
// keeps the selected GameObject, sending deselect and select as the selection moves; each frame it updates its input
// modules, makes the first one that should activate the current module and lets that module process. RaycastAll asks
// every enabled raycaster and sorts their hits. The system reads no input itself: a host sends a pointer click or a
// submit to an object through ExecuteEvents, as an input module would.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        /// <summary>The enabled event systems, the current one first. Never replaced: the project keeps a reference to
        /// it, found by reflection under this name.</summary>
        static readonly List<EventSystem> m_EventSystems = new List<EventSystem>();

        readonly List<BaseInputModule> m_SystemInputModules = new List<BaseInputModule>();
        BaseInputModule m_CurrentInputModule;

        /// <summary>The first enabled event system; setting an enabled one moves it to the front.</summary>
        public static EventSystem current
        {
            get => m_EventSystems.Count > 0 ? m_EventSystems[0] : null;
            set
            {
                int index = m_EventSystems.IndexOf(value);
                if (index <= 0) return;
                m_EventSystems.RemoveAt(index);
                m_EventSystems.Insert(0, value);
            }
        }

        public GameObject currentSelectedGameObject { get; private set; }

        /// <summary>True while a selection change sends its deselect and select.</summary>
        public bool alreadySelecting { get; private set; }

        /// <summary>Whether move, submit and cancel events are sent.</summary>
        public bool sendNavigationEvents { get; set; } = true;

        /// <summary>How many pixels a pointer moves before a drag starts.</summary>
        public int pixelDragThreshold { get; set; } = 10;

        /// <summary>The input module that processes this system's input.</summary>
        public BaseInputModule currentInputModule => m_CurrentInputModule;

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (alreadySelecting || selected == currentSelectedGameObject) return;
            alreadySelecting = true;
            try
            {
                ExecuteEvents.Execute(currentSelectedGameObject, pointer, ExecuteEvents.deselectHandler);
                currentSelectedGameObject = selected;
                ExecuteEvents.Execute(selected, pointer, ExecuteEvents.selectHandler);
            }
            finally { alreadySelecting = false; }
        }

        /// <summary>Lists again the active input modules on this object; a current module no longer among them is deactivated.</summary>
        public void UpdateModules()
        {
            GetComponents(m_SystemInputModules);
            m_SystemInputModules.RemoveAll(module => module == null || !module.IsActive());
            if (m_CurrentInputModule != null && !m_SystemInputModules.Contains(m_CurrentInputModule)) ChangeEventModule(null);
        }

        /// <summary>Every enabled raycaster's hits under the pointer, the topmost first.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            List<BaseRaycaster> modules = RaycasterManager.GetRaycasters();
            for (int i = 0; i < modules.Count; i++)
            {
                BaseRaycaster module = modules[i];
                if (module != null && module.IsActive()) module.Raycast(eventData, raycastResults);
            }
            raycastResults.Sort(RaycastComparer);
        }

        /// <summary>
        /// Between hits of different raycasters: the higher camera depth when both have a camera, then the higher sort
        /// order priority, then the higher render order priority. Then the higher sorting layer, the higher sorting
        /// order, the greater depth under one root raycaster, the nearer distance, the sorting group (both in one) and
        /// finally the hit index.
        /// </summary>
        static int RaycastComparer(RaycastResult lhs, RaycastResult rhs)
        {
            if (lhs.module != rhs.module && lhs.module != null && rhs.module != null)
            {
                Camera lhsCamera = lhs.module.eventCamera;
                Camera rhsCamera = rhs.module.eventCamera;
                if (lhsCamera != null && rhsCamera != null && lhsCamera.depth != rhsCamera.depth)
                    return rhsCamera.depth.CompareTo(lhsCamera.depth);
                if (lhs.module.sortOrderPriority != rhs.module.sortOrderPriority)
                    return rhs.module.sortOrderPriority.CompareTo(lhs.module.sortOrderPriority);
                if (lhs.module.renderOrderPriority != rhs.module.renderOrderPriority)
                    return rhs.module.renderOrderPriority.CompareTo(lhs.module.renderOrderPriority);
            }

            if (lhs.sortingLayer != rhs.sortingLayer)
                return SortingLayer.GetLayerValueFromID(rhs.sortingLayer).CompareTo(SortingLayer.GetLayerValueFromID(lhs.sortingLayer));
            if (lhs.sortingOrder != rhs.sortingOrder) return rhs.sortingOrder.CompareTo(lhs.sortingOrder);
            if (lhs.depth != rhs.depth && lhs.module != null && rhs.module != null && lhs.module.rootRaycaster == rhs.module.rootRaycaster)
                return rhs.depth.CompareTo(lhs.depth);
            if (lhs.distance != rhs.distance) return lhs.distance.CompareTo(rhs.distance);

            int invalid = Rendering.SortingGroup.invalidSortingGroupID;
            if (lhs.sortingGroupID != invalid && rhs.sortingGroupID != invalid)
            {
                if (lhs.sortingGroupID != rhs.sortingGroupID) return lhs.sortingGroupID.CompareTo(rhs.sortingGroupID);
                if (lhs.sortingGroupOrder != rhs.sortingGroupOrder) return rhs.sortingGroupOrder.CompareTo(lhs.sortingGroupOrder);
            }
            return lhs.index.CompareTo(rhs.index);
        }

        /// <summary>The current system updates its modules, switches to the first that should activate (or the first
        /// supported one when it has none), and otherwise lets its current module process.</summary>
        protected virtual void Update()
        {
            if (current != this) return;
            foreach (BaseInputModule module in m_SystemInputModules.ToArray())
                if (module != null) module.UpdateModule();

            bool changed = false;
            foreach (BaseInputModule module in m_SystemInputModules)
            {
                if (module == null || !module.IsModuleSupported() || !module.ShouldActivateModule()) continue;
                if (m_CurrentInputModule != module)
                {
                    ChangeEventModule(module);
                    changed = true;
                }
                break;
            }

            if (m_CurrentInputModule == null)
            {
                foreach (BaseInputModule module in m_SystemInputModules)
                {
                    if (module == null || !module.IsModuleSupported()) continue;
                    ChangeEventModule(module);
                    changed = true;
                    break;
                }
            }

            if (!changed && m_CurrentInputModule != null) m_CurrentInputModule.Process();
        }

        void ChangeEventModule(BaseInputModule module)
        {
            if (m_CurrentInputModule == module) return;
            if (m_CurrentInputModule != null) m_CurrentInputModule.DeactivateModule();
            if (module != null) module.ActivateModule();
            m_CurrentInputModule = module;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            m_EventSystems.Add(this);
        }

        protected override void OnDisable()
        {
            ChangeEventModule(null);
            m_EventSystems.Remove(this);
            base.OnDisable();
        }
    }
}
