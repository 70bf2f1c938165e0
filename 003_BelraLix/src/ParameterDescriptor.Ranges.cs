using System;

namespace BelraLix
{
    public abstract partial class ParameterDescriptor
    {
        /// <summary>The descriptor the modifier declares under the id, whatever its value type; null when none.</summary>
        public static ParameterDescriptor Find(BaseModifier modifier, int id) => modifier?.Descriptors?.Find(id);

        /// <summary>Where the parameter sits among the modifier's markup slots.</summary>
        public int SlotOn(BaseModifier modifier) => Slot;
    }

    public sealed partial class ParameterDescriptor<TOwner, TValue>
    {
        /// <summary>The value of the reader's next slot, or the owner's own when the slot is empty; range rules layer onto it.</summary>
        public TValue ResolveNext(ref ParameterReader reader, TOwner owner, in RangeApplyContext context)
        {
            TValue value = reader.Next(out ReadOnlySpan<char> token) && parse(token, out TValue parsed) ? parsed : accessor.Get(owner);
            return UniTextRanges.Layer(owner, this, in context, value);
        }
    }
}
