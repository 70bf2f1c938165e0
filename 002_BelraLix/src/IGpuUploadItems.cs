// The C# side of a native texture sub-upload plugin, which is not present: delivery (GpuUploadDelivery, a stand-in
// under stubs/GpuUpload) writes the regions into the texture's device memory in the plugin's place.
using System;
using Unity.Collections;

namespace BelraLix
{
    /// <summary>
    /// What one delivery uploads (<see cref="GpuUploadDelivery.TryDeliver"/>): Count items, each with its regions
    /// and its bytes in one shared slot, the items' bytes back to back in item order.
    /// </summary>
    public interface IGpuUploadItems
    {
        int Count { get; }

        /// <summary>
        /// Fills regions (at most regions.Length) for the item whose bytes start at slotOffset in the slot, sets bytes
        /// to the item's byte count and returns how many regions it filled.
        /// </summary>
        int GetRegions(int index, long slotOffset, Span<GpuUploadRegion> regions, out int bytes);

        /// <summary>Writes items start to start + count - 1 into the slot, the first at the slot's start.</summary>
        void Write(int start, int count, NativeArray<byte> slot);

        /// <summary>Items start to start + count - 1 were submitted.</summary>
        void Submitted(int start, int count);
    }
}
