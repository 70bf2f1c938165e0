using System;
using UnityEngine;

namespace BelraLix
{
    /// <summary>The device image footprint, where one image texel is origin + (x, y) / density.</summary>
    public readonly struct RasterLayout
    {
        public readonly Rect Bounds;
        public readonly Vector2 Density;
        public readonly Vector2 Origin;
        public readonly Vector2Int Size;
        public readonly Vector2Int Capacity;
        public readonly int Border;

        public RasterLayout(Rect bounds, Vector2 density, Vector2 origin, int border = 2)
        {
            if (!float.IsFinite(bounds.x) || !float.IsFinite(bounds.y) || !float.IsFinite(bounds.width) ||
                !float.IsFinite(bounds.height) || bounds.width <= 0f || bounds.height <= 0f)
                throw new ArgumentOutOfRangeException(nameof(bounds), "Raster bounds must be finite and positive.");

            if (!float.IsFinite(density.x) || !float.IsFinite(density.y) || density.x <= 0f || density.y <= 0f)
                throw new ArgumentOutOfRangeException(nameof(density), "Raster density must be finite and positive.");

            if (!float.IsFinite(origin.x) || !float.IsFinite(origin.y))
                throw new ArgumentOutOfRangeException(nameof(origin));

            if (border < 0) throw new ArgumentOutOfRangeException(nameof(border));

            // The edges are computed in texel units relative to the origin, rounded outward, then
            // widened by the border, all in double so large products do not overflow float. For
            // example, x 10.3 at density 2 with border 2 gives floor(20.6) - 2 = 18.
            double left = Math.Floor((bounds.x - (double)origin.x) * density.x) - border;
            double bottom = Math.Floor((bounds.y - (double)origin.y) * density.y) - border;
            double right = Math.Ceiling(((double)bounds.x + bounds.width - origin.x) * density.x) + border;
            double top = Math.Ceiling(((double)bounds.y + bounds.height - origin.y) * density.y) + border;
            double width = right - left;
            double height = top - bottom;
            int limit = SystemInfo.maxTextureSize;
            // This rejects sizes over the device limit and any raster with no texel inside its
            // border.
            if (!double.IsFinite(width) || !double.IsFinite(height) || width > limit || height > limit ||
                width <= border * 2d || height <= border * 2d)
                throw new InvalidOperationException(
                    $"The required {width} by {height} raster cannot be represented within the device texture limit of {limit}.");

            Density = density;
            Origin = origin;
            Border = border;
            // The cast is exact because width and height are whole numbers no larger than the
            // limit.
            Size = new Vector2Int((int)width, (int)height);
            // Capacity is never below Size except where the limit clamps it.
            Capacity = new Vector2Int(Quantize(Size.x, limit), Quantize(Size.y, limit));
            // Bounds are snapped to the texel grid and include the border, so they usually exceed
            // the requested bounds.
            Bounds = new Rect(
                (float)(origin.x + left / density.x), (float)(origin.y + bottom / density.y),
                (float)(width / density.x), (float)(height / density.y));
            if (!float.IsFinite(Bounds.x) || !float.IsFinite(Bounds.y) ||
                !float.IsFinite(Bounds.xMax) || !float.IsFinite(Bounds.yMax))
                throw new InvalidOperationException("The raster bounds and filtering border exceed representable plane coordinates.");
        }

        static int Quantize(int size, int limit)
        {
            // Preserve non-power-of-two image extents, but let nearby tube sizes share
            // allocations without doubling the device memory of every plane.
            int bucket = Mathf.Min(64, Mathf.Max(1, Mathf.NextPowerOfTwo(size) / 32));
            // For example, 300 gets bucket 512/32 = 16 and becomes 304; 5000 gets bucket 64 and
            // becomes 5056; 20 gets bucket 1 and stays 20.
            return Mathf.Min(limit, (size + bucket - 1) / bucket * bucket);
        }
    }
}
