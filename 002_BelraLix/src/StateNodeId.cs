using System;
using UnityEngine;

namespace BelraLix
{
    /// <summary>Serialized identity of one node of an authoring tree; the default names none.</summary>
    [Serializable]
    public struct StateNodeId : IEquatable<StateNodeId>
    {
        [SerializeField] private long id;

        /// <summary>A new identity, distinct from every other this process makes and (being random) from saved ones.</summary>
        public static StateNodeId New()
        {
            long value;
            do value = BitConverter.ToInt64(Guid.NewGuid().ToByteArray(), 0); while (value == 0);
            return new StateNodeId { id = value };
        }

        public bool IsValid => id != 0;
        public bool Equals(StateNodeId other) => id == other.id;
        public override bool Equals(object obj) => obj is StateNodeId other && Equals(other);
        public override int GetHashCode() => id.GetHashCode();
        public static bool operator ==(StateNodeId left, StateNodeId right) => left.Equals(right);
        public static bool operator !=(StateNodeId left, StateNodeId right) => !left.Equals(right);
    }
}
