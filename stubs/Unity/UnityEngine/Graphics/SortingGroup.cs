// Stand-in for UnityEngine.Rendering.SortingGroup (Unity engine core module); written from Unity's documentation and
// this project's callers, not Unity's code. A group sorts the renderers under it as one unit by its own sorting layer
// and order. The enabled groups are numbered in the order they were enabled; a renderer's group is the nearest enabled
// one above it (Renderer.sortingGroupID), and its order in the group is its place among the group's renderers in
// hierarchy order. The project reads those numbers through the non-public members below, by reflection.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public sealed class SortingGroup : Behaviour
    {
        static readonly List<SortingGroup> s_Enabled = new List<SortingGroup>();

        public int sortingLayerID { get; set; }
        public int sortingOrder { get; set; }

        /// <summary>The group id of a renderer in no group.</summary>
        internal static int invalidSortingGroupID => -1;

        /// <summary>The enabled group with this id, or null.</summary>
        internal static SortingGroup GetSortingGroupByIndex(int index)
            => index >= 0 && index < s_Enabled.Count ? s_Enabled[index] : null;

        internal int index => s_Enabled.IndexOf(this);

        /// <summary>The nearest enabled group at or above the transform, or null.</summary>
        internal static SortingGroup Above(Transform transform)
        {
            for (Transform t = transform; t != null; t = t.parent)
                foreach (SortingGroup group in t.GetComponents<SortingGroup>())
                    if (group.isActiveAndEnabled) return group;
            return null;
        }

        void OnEnable() => s_Enabled.Add(this);

        void OnDisable() => s_Enabled.Remove(this);
    }
}
