// Stand-in for UnityEngine.CanvasGroup (Unity UI module); written from Unity's documentation and this project's
// callers, not Unity's code. It keeps the group's alpha and whether its children take input; Selectable reads
// interactable up the hierarchy, and a raycast through the group passes while it blocks raycasts. When whether the
// group lets input through changes (interactable, blocksRaycasts, ignoreParentGroups, or the group being enabled or
// disabled), the behaviours on its object and below it get the OnCanvasGroupChanged message. Nothing is drawn.
namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour, ICanvasRaycastFilter
    {
        bool m_Interactable = true;
        bool m_BlocksRaycasts = true;
        bool m_IgnoreParentGroups;

        public float alpha { get; set; } = 1f;

        public bool interactable
        {
            get => m_Interactable;
            set { if (m_Interactable != value) { m_Interactable = value; Changed(); } }
        }

        public bool blocksRaycasts
        {
            get => m_BlocksRaycasts;
            set { if (m_BlocksRaycasts != value) { m_BlocksRaycasts = value; Changed(); } }
        }

        public bool ignoreParentGroups
        {
            get => m_IgnoreParentGroups;
            set { if (m_IgnoreParentGroups != value) { m_IgnoreParentGroups = value; Changed(); } }
        }

        /// <summary>Whether a raycast may hit the group's elements: while it blocks raycasts.</summary>
        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) => blocksRaycasts;

        void OnEnable() => Changed();

        void OnDisable() => Changed();

        void Changed()
        {
            if (gameObject != null && gameObject.activeInHierarchy) Messages.SendToHierarchy(transform, "OnCanvasGroupChanged");
        }
    }
}
