// The C# side of a native texture sub-upload plugin, which is not present: delivery (GpuUploadDelivery, a stand-in
// under stubs/GpuUpload) writes the regions into the texture's device memory in the plugin's place.
namespace BelraLix
{
    public enum GpuUploadTargetState
    {
        Active,
        /// <summary>The texture was destroyed or lost its storage.</summary>
        Stale,
        /// <summary>Close was called.</summary>
        Closed,
    }
}
