using System;

namespace BelraLix
{
    /// <summary>
    /// The parameters of one modifier type, its own after those of its base type. count is the
    /// number of slots its own parameters take.
    /// </summary>
    public sealed class ParameterDescriptorSet
    {
        private readonly ParameterDescriptor[] all;

        public ParameterDescriptorSet(Type ownerType, int count, ParameterDescriptorSet baseSet, params ParameterDescriptor[] descriptors)
        {
            OwnerType = ownerType ?? throw new ArgumentNullException(nameof(ownerType));
            SlotCount = count;
            ParameterDescriptor[] inherited = baseSet?.all ?? Array.Empty<ParameterDescriptor>();
            all = new ParameterDescriptor[inherited.Length + (descriptors?.Length ?? 0)];
            inherited.CopyTo(all, 0);
            descriptors?.CopyTo(all, inherited.Length);
        }

        public Type OwnerType { get; }

        public int SlotCount { get; }

        public ReadOnlySpan<ParameterDescriptor> Descriptors => all;

        public ParameterDescriptor Find(int id)
        {
            foreach (ParameterDescriptor descriptor in all)
                if (descriptor.Id == id) return descriptor;
            return null;
        }
    }
}
