// The C# side of a native texture sub-upload plugin, which is not present: delivery here writes the regions into
// the stand-in texture's device memory (UnityEngine.StandIn.Gpu.Memory) instead of a native plugin.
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
