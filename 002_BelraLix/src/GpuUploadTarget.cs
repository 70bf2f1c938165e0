// The C# side of a native texture sub-upload plugin, which is not present: delivery (GpuUploadDelivery, a stand-in
// under stubs/GpuUpload) writes the regions into the texture's device memory in the plugin's place.
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// A texture registered for sub-uploads (<see cref="GpuUpload.TryRegister"/>). It stays Active until its texture
    /// is destroyed (Stale) or it is closed (Closed, which wins over Stale).
    /// </summary>
    public sealed class GpuUploadTarget
    {
        private bool closed;

        internal GpuUploadTarget(Texture texture) => Texture = texture;

        public Texture Texture { get; }

        public GpuUploadTargetState State =>
            closed ? GpuUploadTargetState.Closed :
            GpuUploadDelivery.HasNoNativeStorage(Texture) ? GpuUploadTargetState.Stale : GpuUploadTargetState.Active;

        /// <summary>
        /// True once closed and no ticket of the target is outstanding. Delivery completes synchronously here, so
        /// no ticket is ever outstanding and a closed target is released at once.
        /// </summary>
        public bool IsReleased => closed;

        /// <summary>No further deliveries reach the texture; closing again does nothing.</summary>
        public void Close() => closed = true;
    }
}
