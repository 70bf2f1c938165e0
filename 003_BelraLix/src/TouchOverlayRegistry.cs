using System.Collections.Generic;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// The touch overlays (selection handles, magnifier) of the fields: one instance of each
    /// prefab per root canvas, made on first use under that canvas and shared by its fields.
    /// </summary>
    static class TouchOverlayRegistry
    {
        static readonly Dictionary<(Object prefab, Canvas canvas), Component> instances = new Dictionary<(Object, Canvas), Component>();

        internal static T GetOrCreate<T>(T prefab, Canvas referenceCanvas) where T : Component
        {
            Canvas root = referenceCanvas != null ? referenceCanvas.rootCanvas : null;
            var key = ((Object)prefab, root);
            // A destroyed instance (its canvas went away) counts as none and is made again.
            if (instances.TryGetValue(key, out Component existing) && existing != null) return (T)existing;
            T instance = root != null ? Object.Instantiate(prefab, root.transform) : Object.Instantiate(prefab);
            instance.name = prefab.name;
            instances[key] = instance;
            return instance;
        }
    }
}
