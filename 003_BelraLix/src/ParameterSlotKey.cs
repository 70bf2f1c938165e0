/*
 * Identifies one parameter slot by modifier instance, parameter descriptor, range entity and
 * segment, for use as a hashed lookup key. Equality and hashing treat the modifier and descriptor
 * by reference identity.
 */
using System;
using System.Runtime.CompilerServices;

namespace BelraLix
{
    internal readonly struct ParameterSlotKey : IEquatable<ParameterSlotKey>
    {
        public readonly BaseModifier modifier;
        public readonly ParameterDescriptor parameter;
        public readonly RangeIdentity entity;
        public readonly RangeSegmentId segment;

        public ParameterSlotKey(
            BaseModifier modifier,
            ParameterDescriptor parameter,
            RangeIdentity entity,
            RangeSegmentId segment)
        {
            this.modifier = modifier;
            this.parameter = parameter;
            this.entity = entity;
            this.segment = segment;
        }

        public bool Equals(ParameterSlotKey other)
        {
            // Reference comparison keeps separate modifier or descriptor instances apart even if
            // their own Equals would match them.
            return ReferenceEquals(modifier, other.modifier)
                && ReferenceEquals(parameter, other.parameter)
                && entity == other.entity
                && segment == other.segment;
        }

        public override bool Equals(object obj)
        {
            return obj is ParameterSlotKey other && Equals(other);
        }

        public override int GetHashCode()
        {
            // RuntimeHelpers.GetHashCode gives identity hashes, consistent with the reference
            // equality above, and yields 0 for a null reference.
            return HashCode.Combine(
                RuntimeHelpers.GetHashCode(modifier),
                RuntimeHelpers.GetHashCode(parameter),
                entity,
                segment);
        }
    }
}
