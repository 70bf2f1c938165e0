// Stand-in for UnityEngine.CanvasGroup (Unity UI module); written from Unity's documentation and this project's
// callers, not Unity's code. It keeps the group's alpha and whether its children take input; Selectable reads
// interactable up the hierarchy. Nothing is drawn.
namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }
}
