using System;
using UnityEngine;

namespace BelraLix
{
    /// <summary>A progress curve: one of the <see cref="EasingType"/> shapes.</summary>
    [Serializable]
    public struct Ease
    {
        [SerializeField] private EasingType type;

        public static Ease Of(EasingType type) => new Ease { type = type };

        public float Evaluate(float t) => type.Evaluate(t);
    }
}
