using System;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// When a branch applies: the states that must be held, and the states that must be absent.
    /// </summary>
    /// <remarks>
    /// Stored as state names; <see cref="Compile"/> turns them into a pair of masks for matching.
    /// </remarks>
    [Serializable]
    public struct InteractionStateSpec
    {
        /// <summary>The branch that always applies; a new chain starts here.</summary>
        public static readonly InteractionStateSpec Always = default;

        [Tooltip("States that must all be held for this to match; empty asks for none of them.")]
        [SerializeField]
        private string[] required;

        [Tooltip("States that must none be held for this to match; empty refuses none of them.")]
        [SerializeField]
        private string[] forbidden;

        public InteractionStateSpec(string[] required, string[] forbidden)
        {
            this.required = new ReadOnlyArray<string>(required).ToArray();
            this.forbidden = new ReadOnlyArray<string>(forbidden).ToArray();
        }

        /// <summary>States that must all be held.</summary>
        public ReadOnlyArray<string> Required => new ReadOnlyArray<string>(required);

        public ReadOnlyArray<string> Forbidden => new ReadOnlyArray<string>(forbidden);

        /// <summary>No requirements at all, so every state matches.</summary>
        public bool IsAlways => Required.Length == 0 && Forbidden.Length == 0;

        /// <summary>
        /// Whether <paramref name="states"/> is allowed. The spec is compiled on every call, so
        /// <see cref="Compile"/> once when matching repeatedly.
        /// </summary>
        public bool Matches(in InteractionStateSet states) => Compile().Matches(in states);

        /// <summary>How many states this requires and excludes.</summary>
        public int Specificity => Compile().Specificity;

        /// <summary>A lighter form for repeated matching.</summary>
        public Matcher Compile() => new Matcher(MaskOf(required), MaskOf(forbidden));

        private static ulong MaskOf(string[] names)
        {
            // A null array, as in a default spec such as Always, gives an empty mask.
            if (names == null)
                return 0;

            ulong mask = 0;

            for (int i = 0; i < names.Length; i++)
            {
                // Register, not a lookup: compiling a spec adds any name not yet known. A name
                // listed twice sets the same bit once.
                var state = InteractionStates.Register(names[i]);

                // A name that yields no valid state contributes nothing.
                if (state.IsValid)
                    mask |= InteractionStateSet.Mask(state.Id);
            }

            return mask;
        }

        public override string ToString()
        {
            if (IsAlways)
                return "always";

            // Required Hover and Pressed with forbidden Disabled reads "Hover + Pressed
            // -Disabled"; forbidden Disabled alone reads "-Disabled".
            var text = string.Join(" + ", required ?? Array.Empty<string>());

            if (forbidden != null && forbidden.Length > 0)
                text = (text.Length > 0 ? text + " " : string.Empty) + "-" + string.Join(" -", forbidden);

            return text;
        }

        /// <summary>A spec compiled down to its required and forbidden masks.</summary>
        public readonly struct Matcher
        {
            private readonly ulong required;
            private readonly ulong forbidden;

            internal Matcher(ulong required, ulong forbidden)
            {
                this.required = required;
                this.forbidden = forbidden;
            }

            /// <summary>
            /// Required 0b011 with forbidden 0b100 matches bits 0b1011 but not 0b0111. A state that
            /// is both required and forbidden can never match.
            /// </summary>
            public bool Matches(in InteractionStateSet states) =>
                (states.Bits & required) == required && (states.Bits & forbidden) == 0;

            /// <summary>Counts the populated bits, which is the whole of specificity.</summary>
            public int Specificity => new InteractionStateSet { Bits = required | forbidden }.Count;
        }
    }
}
