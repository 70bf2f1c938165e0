using System;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// Reads rectangles of sprite textures into pooled RGBA byte arrays, resampled to a requested
    /// size. Textures that keep their pixels in memory are sampled bilinearly at each texel's
    /// centre; any other texture reads as transparent. Row 0 is the bottom row.
    /// </summary>
    internal static class SpritePixelReader
    {
        /// <summary>
        /// One rectangle to read. <see cref="width"/>, <see cref="height"/> and
        /// <see cref="pixels"/> are filled by <see cref="Read"/>; the caller gives
        /// <see cref="pixels"/> back with <see cref="ArrayPool{T}.Return"/>.
        /// </summary>
        public struct Request
        {
            public readonly Texture texture;
            public readonly Vector2 uvMin;
            public readonly Vector2 uvMax;
            /// <summary>Texels along the rectangle's longer side.</summary>
            public readonly int size;

            /// <summary>
            /// A tightly packed sprite's outline, normalized 0 to 1 across the rectangle, or null
            /// to read the whole rectangle. Texels whose centre lies in no triangle read alpha 0.
            /// </summary>
            public Vector2[] meshPositions;
            public ushort[] meshTriangles;

            public int width;
            public int height;
            /// <summary>width * height RGBA pixels, four bytes each, rented from the pool; may be longer.</summary>
            public byte[] pixels;

            public Request(Texture texture, Vector2 uvMin, Vector2 uvMax, int size)
            {
                this.texture = texture;
                this.uvMin = uvMin;
                this.uvMax = uvMax;
                this.size = size;
                meshPositions = null;
                meshTriangles = null;
                width = 0;
                height = 0;
                pixels = null;
            }
        }

        public static void Read(Span<Request> requests)
        {
            for (int i = 0; i < requests.Length; i++)
            {
                Read(ref requests[i]);
            }
        }

        private static void Read(ref Request request)
        {
            if (request.size < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(request), request.size, "A pixel read needs a size of at least one texel.");
            }

            Texture texture = request.texture;
            Vector2 span = request.uvMax - request.uvMin;
            // The rectangle's own texels set the aspect: a 64 by 16 rectangle read at size 32
            // comes out 32 by 8. A texture of unknown size counts as square.
            float spanX = Mathf.Abs(span.x) * (texture != null ? texture.width : 1);
            float spanY = Mathf.Abs(span.y) * (texture != null ? texture.height : 1);
            float longer = Mathf.Max(spanX, spanY);
            request.width = longer > 0f ? Mathf.Max(1, Mathf.RoundToInt(request.size * spanX / longer)) : 1;
            request.height = longer > 0f ? Mathf.Max(1, Mathf.RoundToInt(request.size * spanY / longer)) : 1;

            int width = request.width;
            int height = request.height;
            int length = width * height * 4;
            byte[] pixels = ArrayPool<byte>.Rent(length);
            request.pixels = pixels;

            if (!(texture is Texture2D source))
            {
                // Nothing in memory to read: the rectangle is transparent.
                Array.Clear(pixels, 0, length);
                return;
            }

            for (int y = 0; y < height; y++)
            {
                float v = request.uvMin.y + (y + 0.5f) / height * span.y;
                for (int x = 0; x < width; x++)
                {
                    float u = request.uvMin.x + (x + 0.5f) / width * span.x;
                    Color color = source.GetPixelBilinear(u, v);
                    int p = (y * width + x) * 4;
                    pixels[p] = ToByte(color.r);
                    pixels[p + 1] = ToByte(color.g);
                    pixels[p + 2] = ToByte(color.b);
                    pixels[p + 3] = ToByte(color.a);
                }
            }

            if (request.meshPositions != null && request.meshTriangles != null)
            {
                MaskOutline(pixels, width, height, request.meshPositions, request.meshTriangles);
            }
        }

        private static byte ToByte(float value)
        {
            return (byte)Mathf.RoundToInt(Mathf.Clamp01(value) * 255f);
        }

        /// <summary>
        /// Clears the alpha of every texel whose centre lies outside all of the outline's triangles.
        /// </summary>
        private static void MaskOutline(byte[] pixels, int width, int height, Vector2[] positions, ushort[] triangles)
        {
            int texels = width * height;
            byte[] covered = ArrayPool<byte>.Rent(texels);
            try
            {
                Array.Clear(covered, 0, texels);
                for (int t = 0; t + 2 < triangles.Length; t += 3)
                {
                    // Into texel space, where texel x's centre sits at x + 0.5.
                    Vector2 a = Vector2.Scale(positions[triangles[t]], new Vector2(width, height));
                    Vector2 b = Vector2.Scale(positions[triangles[t + 1]], new Vector2(width, height));
                    Vector2 c = Vector2.Scale(positions[triangles[t + 2]], new Vector2(width, height));
                    float area = Cross(a, b, c);
                    // A flat triangle covers no centre.
                    if (area == 0f)
                    {
                        continue;
                    }

                    int xMin = Mathf.Max(0, Mathf.FloorToInt(Mathf.Min(a.x, Mathf.Min(b.x, c.x)) - 0.5f));
                    int xMax = Mathf.Min(width - 1, Mathf.CeilToInt(Mathf.Max(a.x, Mathf.Max(b.x, c.x)) - 0.5f));
                    int yMin = Mathf.Max(0, Mathf.FloorToInt(Mathf.Min(a.y, Mathf.Min(b.y, c.y)) - 0.5f));
                    int yMax = Mathf.Min(height - 1, Mathf.CeilToInt(Mathf.Max(a.y, Mathf.Max(b.y, c.y)) - 0.5f));
                    // Flipping the edge tests by the winding accepts either orientation.
                    float side = area > 0f ? 1f : -1f;
                    for (int y = yMin; y <= yMax; y++)
                    {
                        for (int x = xMin; x <= xMax; x++)
                        {
                            Vector2 p = new Vector2(x + 0.5f, y + 0.5f);
                            // A centre on an edge counts as inside, so triangles sharing that edge
                            // leave no gap between them.
                            if (side * Cross(a, b, p) >= 0f && side * Cross(b, c, p) >= 0f && side * Cross(c, a, p) >= 0f)
                            {
                                covered[y * width + x] = 1;
                            }
                        }
                    }
                }

                for (int i = 0; i < texels; i++)
                {
                    if (covered[i] == 0)
                    {
                        pixels[i * 4 + 3] = 0;
                    }
                }
            }
            finally
            {
                ArrayPool<byte>.Return(covered);
            }
        }

        /// <summary>Twice the signed area of a, b, p: positive when p lies left of a to b.</summary>
        private static float Cross(Vector2 a, Vector2 b, Vector2 p)
        {
            return (b.x - a.x) * (p.y - a.y) - (b.y - a.y) * (p.x - a.x);
        }
    }
}
