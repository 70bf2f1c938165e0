// The C# side of a native texture sub-upload plugin, which is not present: delivery (GpuUploadDelivery, a stand-in
// under stubs/GpuUpload) writes the regions into the texture's device memory in the plugin's place.
namespace BelraLix
{
    /// <summary>
    /// One rectangle of texels to upload: width × height texels at (x, y) of each of layers layers from layer, in
    /// mip. The source is bytes bytes of the slot from offset (an offset into the whole slot), rowPitch bytes from
    /// one row to the next and rowPitch × height from one layer to the next.
    /// </summary>
    public struct GpuUploadRegion
    {
        public int mip, layer, layers, x, y, width, height, rowPitch, bytes;
        public long offset;
        public GpuUploadAspect aspect;

        /// <summary>A region of a 2D texture (layer 0, one layer) of rowPitch × height bytes.</summary>
        public static GpuUploadRegion ForTexture2D(int mip, int x, int y, int width, int height, long offset,
            int rowPitch, GpuUploadAspect aspect) =>
            ForLayers(mip, 0, 1, x, y, width, height, offset, rowPitch, rowPitch * height, aspect);

        public static GpuUploadRegion ForLayers(int mip, int layer, int layers, int x, int y, int width, int height,
            long offset, int rowPitch, int bytes, GpuUploadAspect aspect) =>
            new GpuUploadRegion
            {
                mip = mip, layer = layer, layers = layers, x = x, y = y, width = width, height = height,
                offset = offset, rowPitch = rowPitch, bytes = bytes, aspect = aspect,
            };
    }
}
