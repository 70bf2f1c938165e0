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

        /// <summary>The texels the image occupies, from the texture's lower-left corner: Size texels.</summary>
        public Rect Viewport => new Rect(0f, 0f, Size.x, Size.y);

        /// <summary>
        /// The viewport inside the border, where the image's content draws; the border around it stays clear, so
        /// filtering at the image's edge fades to nothing instead of reading past it.
        /// </summary>
        public Rect ContentViewport => new Rect(Border, Border, Size.x - 2 * Border, Size.y - 2 * Border);

        /// <summary>
        /// Maps a plane point to coordinates of the Capacity-sized texture: Bounds' lower-left corner to (0, 0) and
        /// each further texel by 1 / Capacity. For example, Bounds starting at x 9, density 2 and capacity 304 map
        /// x 10 to 2 / 304. An empty layout maps every point to the origin.
        /// </summary>
        public Matrix4x4 PlaneToTexture => Capacity.x <= 0 || Capacity.y <= 0
            ? Matrix4x4.zero
            : Matrix4x4.Scale(new Vector3(Density.x / Capacity.x, Density.y / Capacity.y, 1f)) *
              Matrix4x4.Translate(new Vector3(-Bounds.x, -Bounds.y, 0f));

        /// <summary>
        /// The viewport in texture coordinates, from (0, 0) to Size / Capacity: where sampling the image stays inside
        /// it, since the texels past Size belong to no image. Empty for an empty layout.
        /// </summary>
        public Rect UvRect => Capacity.x <= 0 || Capacity.y <= 0
            ? Rect.zero
            : new Rect(0f, 0f, (float)Size.x / Capacity.x, (float)Size.y / Capacity.y);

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
