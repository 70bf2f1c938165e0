/*
 * Builds a vector distance field to an alpha iso contour over a rectangular cell range of a tile.
 * ResetVectors marks the range as far, then SeedAlpha samples a byte alpha plane per cell, records
 * alpha and sign, and writes sub-cell vectors at iso crossings. Propagate then spreads the
 * shortest vectors through the range. Vectors are in cell units and point from a cell toward its
 * nearest crossing. No bounds are checked, so the range must lie inside the buffers.
 */
using System.Runtime.CompilerServices;
using Unity.Collections.LowLevel.Unsafe;

namespace BelraLix
{
	/// <summary>
	/// Nearest-crossing vector propagation kernels operating on raw native buffers:
	/// the vector grid uses 4 floats per cell (dx, dy, seed alpha, extra channel) and
	/// the sign grid one byte per cell. Every kernel works on a cell range only.
	/// </summary>
	internal static class DistanceFieldKernel
	{
		/// <summary>
		/// Its square, 1e40, overflows float to infinity, so any finite candidate beats an unset
		/// cell, while two unset cells never replace one another.
		/// </summary>
		internal const float FarDistance = 1e20f;

		/// <summary>
		/// Resets the vector cells in the given range to the far-distance sentinel and
		/// clears their alpha and extra channel.
		/// </summary>
		internal static unsafe void ResetVectors(
			float* vecGrid,
			int tileSize,
			int rxMin,
			int ryMin,
			int rxMax,
			int ryMax)
		{
			for (int cy = ryMin; cy <= ryMax; cy++)
			{
				for (int cx = rxMin; cx <= rxMax; cx++)
				{
					int pi = (cy * tileSize + cx) * 4;
					vecGrid[pi] = FarDistance;
					vecGrid[pi + 1] = FarDistance;
					vecGrid[pi + 2] = 0f;
					vecGrid[pi + 3] = 0f;
				}
			}
		}

		/// <summary>
		/// Clears the sign bytes of the full rows ryMin..ryMax.
		/// </summary>
		internal static unsafe void ClearSigns(byte* signGrid, int tileSize, int ryMin, int ryMax)
		{
			// Clears whole rows from column 0, ignoring any x range, so cells outside rxMin..rxMax
			// on those rows lose their sign too.
			UnsafeUtility.MemClear(signGrid + ryMin * tileSize, (ryMax - ryMin + 1) * tileSize);
		}

		/// <summary>
		/// Seeds every cell in range with its bilinear alpha and sign, then seeds the
		/// offset vectors of neighbouring cells whose alpha crosses the iso level.
		/// </summary>
		internal static unsafe void SeedAlpha(
			byte* plane,
			int width,
			int height,
			float texelsX,
			float texelsY,
			float iso,
			float invScale,
			float offsetX,
			float offsetY,
			float* vecGrid,
			byte* signGrid,
			int tileSize,
			int rxMin,
			int ryMin,
			int rxMax,
			int ryMax)
		{
			for (int cy = ryMin; cy <= ryMax; cy++)
			{
				// Maps the cell centre to plane texels: scale by invScale, subtract the offset,
				// convert to texels, then shift half a texel so integers hit texel centres.
				// Example: cy 0, invScale 1, offsetY 0, texelsY 4 gives ty 1.5, an even blend of
				// texel rows 1 and 2.
				float gy = (cy + 0.5f) * invScale - offsetY;
				float ty = gy * texelsY - 0.5f;

				for (int cx = rxMin; cx <= rxMax; cx++)
				{
					float gx = (cx + 0.5f) * invScale - offsetX;
					float tx = gx * texelsX - 0.5f;

					float a = SampleAlpha(plane, width, height, tx, ty);
					int pi = cy * tileSize + cx;
					vecGrid[pi * 4 + 2] = a;
					signGrid[pi] = a >= iso ? (byte)1 : (byte)0;
				}
			}

			// A second loop is needed because each cell compares with its right and lower
			// neighbours, which must already be sampled. ResetVectors must run first, since a
			// crossing only replaces a longer stored vector.
			for (int cy = ryMin; cy <= ryMax; cy++)
			{
				int row = cy * tileSize;

				for (int cx = rxMin; cx <= rxMax; cx++)
				{
					int pi = row + cx;
					float a = vecGrid[pi * 4 + 2];

					if (cx < rxMax)
					{
						SeedCrossing(vecGrid, pi, pi + 1, a, vecGrid[(pi + 1) * 4 + 2], iso, 1f, 0f);
					}

					if (cy < ryMax)
					{
						SeedCrossing(vecGrid, pi, pi + tileSize, a, vecGrid[(pi + tileSize) * 4 + 2], iso, 0f, 1f);
					}
				}
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static unsafe float SampleAlpha(byte* plane, int width, int height, float px, float py)
		{
			int x0 = Floor(px);
			int y0 = Floor(py);
			float fx = px - x0;
			float fy = py - y0;

			float a00 = AlphaAt(plane, width, height, x0, y0);
			float a10 = AlphaAt(plane, width, height, x0 + 1, y0);
			float a01 = AlphaAt(plane, width, height, x0, y0 + 1);
			float a11 = AlphaAt(plane, width, height, x0 + 1, y0 + 1);

			return Lerp(Lerp(a00, a10, fx), Lerp(a01, a11, fx), fy);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static unsafe float AlphaAt(byte* plane, int width, int height, int x, int y)
		{
			// The unsigned casts also reject negative coordinates; texels outside the plane read
			// as zero alpha.
			if ((uint)x >= (uint)width || (uint)y >= (uint)height)
			{
				return 0f;
			}

			// Plane rows are read in reverse, so y = 0 reads the last row; the byte is scaled to
			// 0..1.
			return plane[(height - 1 - y) * width + x] * (1f / 255f);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static int Floor(float value)
		{
			// The cast truncates toward zero, so negative fractions step down one: -0.5 gives 0,
			// then -1.
			int i = (int)value;
			return value < i ? i - 1 : i;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static float Lerp(float from, float to, float t)
		{
			return from + t * (to - from);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static unsafe void SeedCrossing(
			float* vecGrid,
			int pi0,
			int pi1,
			float a0,
			float a1,
			float iso,
			float dx,
			float dy)
		{
			float d0 = a0 - iso;
			float d1 = a1 - iso;

			// Both samples on the same side of iso means no crossing on this edge; a sample
			// exactly at iso still counts.
			if (d0 * d1 > 0f)
			{
				return;
			}

			float denom = a1 - a0;
			// Near-equal alphas would make t unstable, so the edge is skipped.
			if (denom < 0f ? -denom < 1e-6f : denom < 1e-6f)
			{
				return;
			}

			// Fraction of the edge from cell 0 to the crossing. Example: a0 0.2, a1 0.8, iso 0.5
			// gives t 0.5, so cell 0 gets (0.5, 0) and cell 1 gets (-0.5, 0) on a horizontal edge.
			float t = (iso - a0) / denom;

			if (t < 0f)
			{
				t = 0f;
			}
			else if (t > 1f)
			{
				t = 1f;
			}

			int o = pi0 * 4;
			float ox = dx * t;
			float oy = dy * t;
			// Each endpoint keeps the shorter of its stored and new vector, since one cell can
			// touch up to four seeded edges.
			if (ox * ox + oy * oy < vecGrid[o] * vecGrid[o] + vecGrid[o + 1] * vecGrid[o + 1])
			{
				vecGrid[o] = ox;
				vecGrid[o + 1] = oy;
			}

			int o1 = pi1 * 4;
			float o1x = -dx * (1f - t);
			float o1y = -dy * (1f - t);
			if (o1x * o1x + o1y * o1y < vecGrid[o1] * vecGrid[o1] + vecGrid[o1 + 1] * vecGrid[o1 + 1])
			{
				vecGrid[o1] = o1x;
				vecGrid[o1 + 1] = o1y;
			}
		}

		/// <summary>
		/// In-place two-pass neighbour scan: the forward pass pulls from the left and the
		/// row above, then sweeps each row back from the right; the backward pass pulls
		/// from the right and the row below, then sweeps each row forward from the left.
		/// </summary>
		internal static unsafe void Propagate(
			float* vecGrid,
			int size,
			int rxMin,
			int ryMin,
			int rxMax,
			int ryMax)
		{
			for (int cy = ryMin; cy <= ryMax; cy++)
			{
				int row = cy * size * 4;
				int rowUp = (cy - 1) * size * 4;

				for (int cx = rxMin; cx <= rxMax; cx++)
				{
					int pi = row + cx * 4;
					float vx = vecGrid[pi];
					float vy = vecGrid[pi + 1];
					float d2 = vx * vx + vy * vy;

					if (cx > rxMin)
					{
						// Offsets point from this cell to the neighbour, so adding the neighbour's
						// vector gives this cell's vector to the same crossing.
						CheckProp(pi - 4, ref vx, ref vy, ref d2, -1f, 0f, vecGrid, pi);
					}

					if (cy > ryMin)
					{
						int up = rowUp + cx * 4;

						CheckProp(up, ref vx, ref vy, ref d2, 0f, -1f, vecGrid, pi);

						if (cx > rxMin)
						{
							CheckProp(up - 4, ref vx, ref vy, ref d2, -1f, -1f, vecGrid, pi);
						}

						if (cx < rxMax)
						{
							CheckProp(up + 4, ref vx, ref vy, ref d2, 1f, -1f, vecGrid, pi);
						}
					}

					vecGrid[pi] = vx;
					vecGrid[pi + 1] = vy;
				}

				// This right-to-left sweep lets vectors found later in the row reach cells to
				// their left before the next row reads them.
				for (int cx = rxMax - 1; cx >= rxMin; cx--)
				{
					int pi = row + cx * 4;
					float vx = vecGrid[pi];
					float vy = vecGrid[pi + 1];
					float d2 = vx * vx + vy * vy;

					CheckProp(pi + 4, ref vx, ref vy, ref d2, 1f, 0f, vecGrid, pi);

					vecGrid[pi] = vx;
					vecGrid[pi + 1] = vy;
				}
			}

			// Mirrors the forward pass so vectors also travel upward and leftward; cells outside
			// the range are never read.
			for (int cy = ryMax; cy >= ryMin; cy--)
			{
				int row = cy * size * 4;
				int rowDn = (cy + 1) * size * 4;

				for (int cx = rxMax; cx >= rxMin; cx--)
				{
					int pi = row + cx * 4;
					float vx = vecGrid[pi];
					float vy = vecGrid[pi + 1];
					float d2 = vx * vx + vy * vy;

					if (cx < rxMax)
					{
						CheckProp(pi + 4, ref vx, ref vy, ref d2, 1f, 0f, vecGrid, pi);
					}

					if (cy < ryMax)
					{
						int dn = rowDn + cx * 4;

						CheckProp(dn, ref vx, ref vy, ref d2, 0f, 1f, vecGrid, pi);

						if (cx < rxMax)
						{
							CheckProp(dn + 4, ref vx, ref vy, ref d2, 1f, 1f, vecGrid, pi);
						}

						if (cx > rxMin)
						{
							CheckProp(dn - 4, ref vx, ref vy, ref d2, -1f, 1f, vecGrid, pi);
						}
					}

					vecGrid[pi] = vx;
					vecGrid[pi + 1] = vy;
				}

				for (int cx = rxMin + 1; cx <= rxMax; cx++)
				{
					int pi = row + cx * 4;
					float vx = vecGrid[pi];
					float vy = vecGrid[pi + 1];
					float d2 = vx * vx + vy * vy;

					CheckProp(pi - 4, ref vx, ref vy, ref d2, -1f, 0f, vecGrid, pi);

					vecGrid[pi] = vx;
					vecGrid[pi + 1] = vy;
				}
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static unsafe void CheckProp(
			int nIdx,
			ref float curVx,
			ref float curVy,
			ref float curD2,
			float dx,
			float dy,
			float* vecGrid,
			int curIdx)
		{
			// Example: a left neighbour holding (0.3, 0) offers (-0.7, 0), length squared 0.49.
			float nvx = vecGrid[nIdx] + dx;
			float nvy = vecGrid[nIdx + 1] + dy;
			float nd2 = nvx * nvx + nvy * nvy;

			if (nd2 < curD2)
			{
				curD2 = nd2;
				curVx = nvx;
				curVy = nvy;
				// A cell whose vector is replaced also takes the neighbour's channel 2 and 3
				// values, so these travel outward along with the winning vectors.
				vecGrid[curIdx + 2] = vecGrid[nIdx + 2];
				vecGrid[curIdx + 3] = vecGrid[nIdx + 3];
			}
		}
	}
}
