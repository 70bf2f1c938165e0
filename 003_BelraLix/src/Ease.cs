using System;
using UnityEngine;

namespace BelraLix
{
    /// <summary>A progress curve: one of the <see cref="EasingType"/> shapes.</summary>
    [Serializable]
    public struct Ease : IStateSnapshot<Ease>
    {
        [SerializeField] private EasingType type;

        public static Ease Of(EasingType type) => new Ease { type = type };

        public float Evaluate(float t) => type.Evaluate(t);

        public Ease CaptureStateSnapshot() => this;

        public bool StateEquals(in Ease snapshot) => type == snapshot.type;
    }
}
