using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace BelraLix
{
    /// <summary>
    /// One interaction condition, registered in the <see cref="InteractionStates"/> vocabulary.
    /// The registration returns it, and <see cref="IsValid"/> reports whether it names a
    /// registered condition.
    /// </summary>
    public readonly struct InteractionState : IEquatable<InteractionState>
    {
        /// <summary>
        /// Ids start at 1, so default (Id 0) never names a registered state.
        /// </summary>
        public static readonly InteractionState None = default;

        public readonly int Id;

        internal InteractionState(int id) => Id = id;

        /// <summary>The caption the vocabulary has for it; empty when the state is not registered.</summary>
        public string Name => InteractionStates.NameOf(Id);

        public bool IsValid => Id != 0;

        public bool Equals(InteractionState other) => Id == other.Id;
        public override bool Equals(object obj) => obj is InteractionState other && Equals(other);
        public override int GetHashCode() => Id;
        public override string ToString() => IsValid ? Name : nameof(None);
        public static bool operator ==(InteractionState left, InteractionState right) => left.Id == right.Id;
        public static bool operator !=(InteractionState left, InteractionState right) => left.Id != right.Id;
    }

    /// <summary>
    /// The process-wide vocabulary of interaction conditions, each registered under a name and
    /// identified by a small id.
    /// </summary>
    public static class InteractionStates
    {
        /// <summary>
        /// At most this many conditions can be registered: a set of states travels as a 64-bit word.
        /// </summary>
        public const int Capacity = 64;

        // The registered names in id order; id n is names[n - 1].
        private static readonly List<string> names = new List<string>(Capacity);
        /// <summary>
        /// Ordinal, so "hovered" and "Hovered" are two different captions.
        /// </summary>
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>(Capacity, StringComparer.Ordinal);

        // The built-in conditions; registering one of these names again returns the same id.
        public static readonly InteractionState Hovered = Register("Hovered");
        public static readonly InteractionState Pressed = Register("Pressed");
        public static readonly InteractionState Selected = Register("Selected");
        public static readonly InteractionState Focused = Register("Focused");
        public static readonly InteractionState FocusVisible = Register("Focus Visible");
        public static readonly InteractionState Disabled = Register("Disabled");

        /// <summary>Registers a condition under a caption, once. Asking again with the same caption
        /// returns the id already assigned. An empty or blank caption registers nothing and reports
        /// <see cref="InteractionState.None"/>.</summary>
        public static InteractionState Register(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return InteractionState.None;
            // This lookup runs before the capacity check, so re-registering a known caption still
            // works at 64 states.
            if (ids.TryGetValue(name, out var existing)) return new InteractionState(existing);
            // Past the capacity there is no bit left for another condition.
            if (names.Count >= Capacity)
                throw new InvalidOperationException(
                    $"A process carries at most {Capacity} interaction states; '{name}' would be one too many.");
            names.Add(name);
            // The id is the count after adding, so the first state gets id 1 and the sixty-fourth
            // gets id 64, which is bit 63.
            int id = names.Count;
            ids.Add(name, id);
            return new InteractionState(id);
        }

        /// <summary>The registered captions, in id order.</summary>
        public static IReadOnlyList<string> Names { get; } = new ReadOnlyCollection<string>(names);

        /// <summary>Looks up the state registered under a caption; false when there is none.</summary>
        public static bool TryFind(string name, out InteractionState state)
        {
            // Blank captions are never registered, so they are never found.
            if (!string.IsNullOrEmpty(name) && ids.TryGetValue(name, out int id))
            {
                state = new InteractionState(id);
                return true;
            }
            state = InteractionState.None;
            return false;
        }

        /// <summary>
        /// Id 0 and ids past the registered count give an empty string.
        /// </summary>
        internal static string NameOf(int id) => id >= 1 && id <= names.Count ? names[id - 1] : string.Empty;
    }

    /// <summary>A set of interaction conditions, held as one bit per registered id.</summary>
    public struct InteractionStateSet : IEquatable<InteractionStateSet>
    {
        public static readonly InteractionStateSet Empty = default;

        /// <summary>Bit i is interaction state id i + 1; bounded by the registry's capacity.</summary>
        internal ulong Bits;

        public bool IsEmpty => Bits == 0;
        public int Count
        {
            get
            {
                ulong remaining = Bits;
                int count = 0;
                while (remaining != 0)
                {
                    // Each step clears the lowest set bit. For example, 0b1011 takes three steps
                    // and gives 3.
                    remaining &= remaining - 1;
                    count++;
                }
                return count;
            }
        }

        /// <summary>
        /// None is never a member, and Set ignores it.
        /// </summary>
        public bool Has(InteractionState state) => state.Id != 0 && (Bits & Mask(state.Id)) != 0;

        public void Set(InteractionState state, bool held)
        {
            if (state.Id == 0) return;
            ulong bit = Mask(state.Id);
            Bits = held ? Bits | bit : Bits & ~bit;
        }

        public void Clear() => Bits = 0;

        public void UnionWith(in InteractionStateSet other) => Bits |= other.Bits;

        /// <summary>
        /// Id 1 maps to 1, and id 64 maps to 1 &lt;&lt; 63.
        /// </summary>
        internal static ulong Mask(int id) => (ulong)1 << (id - 1);

        public bool Equals(InteractionStateSet other) => Bits == other.Bits;
        public override bool Equals(object obj) => obj is InteractionStateSet other && Equals(other);
        public override int GetHashCode() => Bits.GetHashCode();
        public override string ToString()
        {
            // The empty set prints as "(resting)", not as an empty string.
            if (Bits == 0) return "(resting)";
            var parts = new List<string>(Count);
            for (int id = 1; id <= InteractionStates.Capacity; id++)
                if ((Bits & Mask(id)) != 0) parts.Add(InteractionStates.NameOf(id));
            return string.Join(" + ", parts);
        }
    }
}
