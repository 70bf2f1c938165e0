using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// Resolve one touch layer's prefab: the field assignment, else the project-wide default,
    /// else it does not exist. There is no built-in prefab and nothing is generated.
    /// </summary>
    static class TouchPresentation<T> where T : Component
    {
        /// <summary>
        /// Each T gets its own static flag, so the warning appears once per component type.
        /// </summary>
        static bool missingReported;

        internal static T Resolve(T prefab, T projectDefault, Canvas referenceCanvas)
        {
            // The casts use Unity's null check, so a destroyed prefab counts as unassigned and
            // falls through to the default.
            var source = (Object)prefab != null ? prefab : projectDefault;
            if ((Object)source != null)
                return TouchOverlayRegistry.GetOrCreate(source, referenceCanvas);
            if (!missingReported)
            {
                missingReported = true;
                Debug.LogWarning($"[UniText] A field has no {typeof(T).Name} prefab to present. Assign one to the field, or a project default in Project Settings → BelraLix → UniText → Selection UI.");
            }
            return null;
        }
    }
}
