// Part of the stand-in for the Unity engine (not Unity's code, and no Unity API): the simulated device memory of
// textures. The stand-in has no graphics device; a texture's "GPU" copy is a byte array made on first use, which
// what stands in for a native upload plugin writes into and a host or test reads. Apply uploads nothing into it.
using System;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine.StandIn
{
    public static class Gpu
    {
        /// <summary>
        /// The texture's device bytes, mip 0 only: its layers back to back (a texture array's depth, otherwise one),
        /// each height rows of width texels, bottom row first, GraphicsFormatUtility.GetBlockSize bytes a texel.
        /// Made zeroed on first use, and again if the texture's size changed.
        /// </summary>
        public static Span<byte> Memory(Texture texture)
        {
            if (ReferenceEquals(texture, null)) throw new ArgumentNullException(nameof(texture));
            if (!texture) throw new InvalidOperationException("The texture was destroyed: it has no device memory.");
            uint blockSize = GraphicsFormatUtility.GetBlockSize(texture.graphicsFormat);
            if (blockSize == 0)
                throw new ArgumentException("The stand-in knows no texel size for the graphics format " + texture.graphicsFormat + ".", nameof(texture));
            long size = (long)texture.width * texture.height * Math.Max(texture.layers, 1) * blockSize;
            if (texture.m_Device == null || texture.m_Device.LongLength != size) texture.m_Device = new byte[checked((int)size)];
            return texture.m_Device;
        }
    }
}
