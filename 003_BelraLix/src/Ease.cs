using System;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// A progress curve: one of the <see cref="EasingType"/> shapes, or an authored
    /// <see cref="AnimationCurve"/> when the type is <see cref="EasingType.Curve"/>.
    /// </summary>
    [Serializable]
    public struct Ease : IStateSnapshot<Ease>
    {
        [SerializeField] private EasingType type;
        [SerializeField] private AnimationCurve curve;

        public static Ease Of(EasingType type) => new Ease { type = type };

        /// <summary>An ease following the authored curve.</summary>
        public static Ease Of(AnimationCurve curve) => new Ease { type = EasingType.Curve, curve = curve };

        /// <summary>The curve's value at t; a Curve ease without a curve gives t.</summary>
        public float Evaluate(float t)
        {
            if (type == EasingType.Curve)
                return curve != null ? curve.Evaluate(t) : t;
            return type.Evaluate(t);
        }

        /// <summary>The ease as it is; an authored curve is shared, not copied.</summary>
        public Ease CaptureStateSnapshot() => this;

        public bool StateEquals(in Ease snapshot) => type == snapshot.type && ReferenceEquals(curve, snapshot.curve);
    }
}
