using System;
using System.Collections.Generic;
using UnityEngine;

namespace BelraLix
{
	/// <summary>
	/// Packs a shape's outline into the texels its shader reads. Each contour is stored as
	/// one or more chunks of edges, each with a bounding box and an arc-length record, and
	/// the points follow two to a texel. At most 256 chunks of at most 128 edges are written.
	/// </summary>
	internal static class ShapeOutline
	{
		public const int MaxChunks = 256;
		public const int MaxChunkEdges = 128;

		// An outline of at most this many whole edges needs no second table: the whole shader
		// takes the distance to every edge, with no box cull at all.
		private const int WholeEdges = 64;

		// Chunking stops shortening below this, forking a contour across more chunks instead.
		private const int LeastChunkEdges = 16;

		/// <summary>
		/// Welding two points closer than this of the bounds' span.
		/// </summary>
		private const float WeldTolerance = 2e-06f;

		/// <summary>
		/// Offset of each winding sample from an edge's midpoint, times the longest side of the
		/// outline's bounds so it does not scale with the size the outline is drawn at.
		/// </summary>
		private const float SampleOffset = 1e-05f;

		/// <summary>
		/// Sine of an angle too shallow to count as a crossing, rather than a place the sweep
		/// would divide by nearly nothing.
		/// </summary>
		private const float ParallelSine = 1e-06f;

		/// <summary>
		/// Scratch state shared by every call and cleared where it is used, so calls into this
		/// class must not overlap, whether across threads or by re-entry.
		/// </summary>
		private static readonly List<Color> boxes = new List<Color>();
		private static readonly List<Color> records = new List<Color>();
		private static readonly List<Color> vertices = new List<Color>();
		private static readonly List<Vector2> edgeFrom = new List<Vector2>();
		private static readonly List<Vector2> edgeTo = new List<Vector2>();
		private static readonly List<int> sweep = new List<int>();
		private static readonly List<int> active = new List<int>();
		private static readonly List<(int edge, float t, Vector2 point)> splits = new List<(int, float, Vector2)>();
		private static readonly List<int> bandStart = new List<int>();
		private static readonly List<int> bandFill = new List<int>();
		private static readonly List<int> bandEdges = new List<int>();
		private static readonly List<Vector2> keptFrom = new List<Vector2>();
		private static readonly List<Vector2> keptTo = new List<Vector2>();
		private static readonly HashSet<(Vector2, Vector2)> keptPieces = new HashSet<(Vector2, Vector2)>();
		private static readonly Dictionary<Vector2, int> ids = new Dictionary<Vector2, int>();
		private static readonly List<int> pieceFrom = new List<int>();
		private static readonly List<int> pieceTo = new List<int>();
		private static readonly List<int> balance = new List<int>();
		private static readonly List<int> next = new List<int>();
		private static readonly List<int> cursor = new List<int>();
		private static readonly List<int> leaving = new List<int>();
		private static readonly List<bool> used = new List<bool>();
		private static readonly Dictionary<Vector2Int, int> weldCells = new Dictionary<Vector2Int, int>();
		private static readonly List<Vector2> welded = new List<Vector2>();
		private static readonly List<int> weldNext = new List<int>();
		private static float weldSize;
		private static int bands;
		private static float bandLow;
		private static float bandHigh;
		private static float bandScale;
		/// <summary>
		/// Orders edges by their leftmost x. The sweep in FindSplits relies on this order to retire
		/// active edges for good.
		/// </summary>
		private static readonly Comparison<int> byLeft = (a, b) =>
			Mathf.Min(edgeFrom[a].x, edgeTo[a].x).CompareTo(Mathf.Min(edgeFrom[b].x, edgeTo[b].x));
		/// <summary>
		/// Groups splits by edge, then by parameter along the edge, so Untangle can walk each
		/// edge's cuts in order with one cursor.
		/// </summary>
		private static readonly Comparison<(int edge, float t, Vector2 point)> byPlace = (a, b) =>
			a.edge != b.edge ? a.edge.CompareTo(b.edge) : a.t.CompareTo(b.t);

		/// <summary>
		/// Appends the texels for a chunked outline: a header, the bounding box and arc-length
		/// records, then the edge endpoints, pairs in one texel. The outline is scaled so its
		/// longest side is 1, centred at zero; the shader shrinks it back by its own size.
		/// Contour i runs from point ends[i-1] to point ends[i], and is open when it is not
		/// closed. Returns the number of chunks it wrote.
		/// </summary>
		public static int Pack(List<Vector2> points, List<int> ends, bool closed, Vector2 center,
			Vector2 half, List<Color> texels,
			List<float> widths = null, List<Color> widthTexels = null)
		{
			// Count the edges, refusing a contour too short to draw.
			var edgeCount = 0;
			for (int i = 0, start = 0; i < ends.Count; start = ends[i++])
			{
				var n = ends[i] - start;
				// A closed contour needs three points to enclose anything, and an open one needs
				// two to make an edge.
				if (n < (closed ? 3 : 2))
				{
					throw new ArgumentException(
						$"Contour {i} has {n} point(s); a {(closed ? "closed" : "open")} contour draws from " +
						$"{(closed ? 3 : 2)}.", nameof(ends));
				}
				edgeCount += Edges(n, closed);
			}

			// A single short contour is one chunk; anything else is cut into chunks of about
			// the square root of the edge count, an even number between the bounds.
			var chunkEdges = ends.Count != 1 || edgeCount > WholeEdges
				? Mathf.Clamp(Mathf.CeilToInt(Mathf.Sqrt(edgeCount)) + 1 & ~1,
					LeastChunkEdges, MaxChunkEdges)
				: WholeEdges;
			// This is a ceiling division per contour, since chunks never span contours. For
			// example, 200 edges in one contour give chunkEdges 16 (ceil(sqrt 200) = 15, rounded
			// up to even) and 13 chunks.
			var chunks = 0;
			for (int i = 0, start = 0; i < ends.Count; start = ends[i++])
			{
				var n = ends[i] - start;
				chunks += (Edges(n, closed) + chunkEdges - 1) / chunkEdges;
			}

			if (chunks > MaxChunks)
			{
				throw new ArgumentException(
					ends.Count > MaxChunks
						? $"An outline of {ends.Count} contours needs a chunk for each; at most {MaxChunks} render. " +
						  "Split it across several shapes or drop contours."
						: $"An outline of {points.Count} points in {ends.Count} contour(s) needs {chunks} chunks; at " +
						  $"most {MaxChunks} render. Flatten it more coarsely or simplify it.", nameof(points));
			}

			// Normalized maps the bounds onto [-1, 1] on each axis, and aspect restores the
			// proportions relative to the longer side. Half (4, 2) gives aspect (1, 0.5).
			var scale = Mathf.Max(half.x, half.y);
			var invX = 1f / half.x;
			var invY = 1f / half.y;
			var aspect = new Vector2(half.x / scale, half.y / scale);

			boxes.Clear();
			records.Clear();
			vertices.Clear();
			widthTexels?.Clear();

			// Texel 0 is the header, then a box and a record for each chunk; the vertices
			// follow, two points to a texel.
			var offset = 1 + 2 * chunks;
			// This counts point slots, two per texel. Three chunks put the first vertex texel at 7
			// and its first slot at 14.
			var vertexOffset = 2 * offset;

			// Widths are laid out four to a texel, one for each point slot, so they line up
			// with the points of the texels before them.
			if (widths != null)
			{
				// Pads the width texels up to the first vertex slot. Slot 14 needs 4 texels, and
				// the first width lands in slot 2 of the last one. widthTexels must be given
				// whenever widths is.
				for (int t = 0; t < (vertexOffset + 3) / 4; t++)
					widthTexels.Add(default);
			}

			for (int contour = 0, first = 0; contour < ends.Count; first = ends[contour++])
			{
				var n = ends[contour] - first;
				var count = Edges(n, closed);
				// Edges are rounded up to even so every texel holds a whole pair. The extra edge
				// has zero length: on a closed contour it runs from the first point back to
				// itself, and on an open one from the last point to itself.
				var pairs = count + (count & 1);
				var groups = (count + chunkEdges - 1) / chunkEdges;
				// Even edges per chunk, spread over the groups. For example, 37 edges with
				// chunkEdges 16 give 3 groups of 14, so chunks start at edges 0, 14 and 28 and
				// hold 14, 14 and 10.
				var edgeSize = (count + groups - 1) / groups + 1 & ~1;

				// What the texels a contour's arc-length needs: its length, and the length
				// of the edges before each group. One pass shared by every chunk of it.
				var contourLength = 0f;
				for (int i = 0; i < count; i++)
				{
					contourLength += Length(points[first + Point(i, n, closed)],
						points[first + Point(i + 1, n, closed)], aspect, invX, invY);
				}

				var before = 0f;

				// Each chunk's box covers the points of its edges, the last one shared with
				// the chunk after it.
				for (int chunkStart = 0; chunkStart < pairs; chunkStart += edgeSize)
				{
					var edgesInChunk = Mathf.Min(edgeSize, pairs - chunkStart);
					var min = new Vector2(float.MaxValue, float.MaxValue);
					var max = new Vector2(float.MinValue, float.MinValue);

					for (int i = chunkStart; i <= chunkStart + edgesInChunk; i++)
					{
						var point = Normalized(points[first + Point(i, n, closed)], center, invX, invY);
						min = Vector2.Min(min, point);
						max = Vector2.Max(max, point);
					}

					boxes.Add(new Color(min.x, min.y, max.x, max.y));

					// An open contour's chunk stops at the contour's last edge.
					var lengthOfChunk = closed ? edgesInChunk : Mathf.Min(edgesInChunk, count - chunkStart);
					// x is the texel holding the chunk's first point. chunkStart is always even, so
					// that point starts a texel.
					records.Add(closed
						// z is the arc-length before the chunk, -1 when the contour is one
						// chunk; w is the contour's whole length.
						? new Color(offset + chunkStart / 2, edgesInChunk,
							groups == 1 ? -1 : before, contourLength)
						// z flags the first chunk of an open contour; w holds the edge count
						// of its last one.
						: new Color(offset + chunkStart / 2, lengthOfChunk,
							chunkStart == 0 ? 1 : 0,
							chunkStart + edgesInChunk >= pairs ? lengthOfChunk : 0));

					// Padding edges add nothing here, since both their ends are the same point.
					for (int i = chunkStart; i < chunkStart + edgesInChunk; i++)
						before += Length(points[first + Point(i, n, closed)], points[first + Point(i + 1, n, closed)], aspect, invX, invY);
				}

				// Two points to a texel; past its end a closed contour wraps to its first
				// point and an open one repeats its last.
				for (int i = 0; i <= pairs; i += 2)
				{
					// The loop runs pairs / 2 + 1 times, and the last texel holds the end point
					// twice. For example, 38 slots give 20 texels, which matches the offset step
					// below.
					var from = Normalized(points[first + Point(i, n, closed)], center, invX, invY);
					var to = Normalized(points[first + Point(Mathf.Min(i + 1, pairs), n, closed)], center, invX, invY);
					vertices.Add(new Color(from.x, from.y, to.x, to.y));
				}

				offset += pairs / 2 + 1;

				if (widths != null)
				{
					// There are two width slots per vertex texel, pairs + 2 in all, and the last
					// is repeated like its point.
					for (int k = 0; k < pairs + 2; k++, vertexOffset++)
					{
						// A new width texel starts at every fourth slot; the slots between fill
						// the texel already there.
						if ((vertexOffset & 3) == 0)
							widthTexels.Add(default);

						var texel = widthTexels[widthTexels.Count - 1];
						texel[vertexOffset & 3] = widths[first + Point(Mathf.Min(k, pairs), n, closed)];
						widthTexels[widthTexels.Count - 1] = texel;
					}
				}
			}

			texels.Clear();
			// z marks an outline of no more than WholeEdges edges, which needs no chunk boxes.
			texels.Add(new Color(aspect.x, aspect.y, edgeCount <= WholeEdges ? 1f : 0f, 0f));
			texels.AddRange(boxes);
			texels.AddRange(records);
			texels.AddRange(vertices);

			return chunks;
		}

		/// <summary>
		/// Rewrites an outline into plain contours that agree with what it fills, however it
		/// crosses itself. The outline is left as it is when nothing needs to change.
		/// </summary>
		public static void Untangle(List<Vector2> points, List<int> ends, FillRule rule)
		{
			// The outline's bounds set the weld grid, the bands and the sampling offset.
			var min = new Vector2(float.MaxValue, float.MaxValue);
			var max = new Vector2(float.MinValue, float.MinValue);

			for (int i = 0; i < points.Count; i++)
			{
				min = Vector2.Min(min, points[i]);
				max = Vector2.Max(max, points[i]);
			}

			var span = Mathf.Max(max.x - min.x, max.y - min.y);

			// This also returns for NaN bounds and for no points at all, where the bounds are
			// still inverted.
			if (!(span > 0f))
				return;

			// Tolerances scale with the outline. A span of 100 welds within 0.0002 and samples
			// 0.001 off an edge.
			weldSize = span * WeldTolerance;
			weldCells.Clear();
			welded.Clear();
			weldNext.Clear();
			edgeFrom.Clear();
			edgeTo.Clear();

			// The edges run between welded points, dropping any that weld to nothing.
			for (int i = 0, start = 0; i < ends.Count; start = ends[i++])
			{
				var n = ends[i] - start;
				var first = Weld(points[start]);
				var previous = first;

				for (int j = 0; j < n; j++)
				{
					// The last point links back to the first, so every contour is treated as
					// closed here.
					var next = j + 1 < n ? Weld(points[start + j + 1]) : first;

					// Equals compares exactly, unlike Vector2's ==. Welding is what makes meeting
					// points equal bit for bit.
					if (!previous.Equals(next))
					{
						edgeFrom.Add(previous);
						edgeTo.Add(next);
					}

					previous = next;
				}
			}

			// Fewer than three edges cannot bound an area.
			if (edgeFrom.Count < 3)
				return;

			FindSplits(weldSize);
			BuildBands(min.y, max.y);

			keptFrom.Clear();
			keptTo.Clear();
			keptPieces.Clear();

			var changed = false;
			var offset = span * SampleOffset;

			// The outline is rebuilt only once some piece of it is dropped.
			for (int e = 0, s = 0; e < edgeFrom.Count; e++)
			{
				var from = edgeFrom[e];

				// An edge's splits come sorted along it, so it is cut into pieces in order.
				while (s < splits.Count && splits[s].edge == e)
				{
					var cut = splits[s].point;
					// Several crossings can cut at one point; skipping the repeats avoids
					// zero-length pieces.
					if (!cut.Equals(from))
					{
						changed |= !Keep(from, cut, offset, rule);
						from = cut;
					}
					s++;
				}

				if (!from.Equals(edgeTo[e]))
					changed |= !Keep(from, edgeTo[e], offset, rule);
			}

			// When every piece is kept, the input already agrees with its fill and is left
			// untouched.
			if (changed)
				Link(points, ends);
		}

		/// <summary>
		/// Finds where the edges cross or touch, recording each cut as a parameter along the
		/// edge it splits. Edges along one line are cut where the other's ends fall inside
		/// them, so their shared stretches come out as matching pieces.
		/// </summary>
		private static void FindSplits(float tolerance)
		{
			splits.Clear();
			sweep.Clear();

			for (int i = 0; i < edgeFrom.Count; i++)
				sweep.Add(i);

			// An edge that ends left of one edge's reach also ends left of every later edge's
			// reach, so it can leave the active list for good.
			sweep.Sort(byLeft);
			active.Clear();

			// A sweep along x, against an active list dropping edges already past where the
			// next could reach: the pairs it visits are the nearby ones. The reach is widened
			// by the tolerance.
			foreach (var edge in sweep)
			{
				var left = Mathf.Min(edgeFrom[edge].x, edgeTo[edge].x) - tolerance;
				var top = Mathf.Min(edgeFrom[edge].y, edgeTo[edge].y) - tolerance;
				var bottom = Mathf.Max(edgeFrom[edge].y, edgeTo[edge].y) + tolerance;
				var kept = 0;

				for (int i = 0; i < active.Count; i++)
				{
					var other = active[i];

					// An edge ending left of this one's reach leaves the active list.
					if (Mathf.Max(edgeFrom[other].x, edgeTo[other].x) < left)
						continue;

					// Survivors are compacted in place, and the tail is cut off after the pass.
					active[kept++] = other;

					if (Mathf.Max(edgeFrom[other].y, edgeTo[other].y) < top ||
						Mathf.Min(edgeFrom[other].y, edgeTo[other].y) > bottom)
					{
						continue;
					}

					Intersect(edge, other, tolerance);
				}

				active.RemoveRange(kept, active.Count - kept);
				active.Add(edge);
			}

			splits.Sort(byPlace);
		}

		private static void Intersect(int i, int j, float tolerance)
		{
			var a = edgeFrom[i];
			var d1 = edgeTo[i] - a;
			var c = edgeFrom[j];
			var d2 = edgeTo[j] - c;
			var d = c - a;
			var denominator = Cross(d1, d2);
			var length1 = d1.magnitude;
			var length2 = d2.magnitude;

			// The denominator is |d1||d2| times the sine of the angle between the edges, so this
			// tests that sine against ParallelSine whatever the edges' lengths.
			if (Mathf.Abs(denominator) > ParallelSine * length1 * length2)
			{
				// Parameters along each edge of where the lines meet; both are in [0, 1]
				// exactly when the edges do.
				var t1 = Cross(d, d2) / denominator;
				var t2 = Cross(d, d1) / denominator;

				// A crossing within the tolerance of an edge's end does not split that edge.
				var inside1 = tolerance / length1;
				// This converts the tolerance to parameter units. For example, 0.0002 on an edge
				// of length 0.5 is 0.0004.
				var inside2 = tolerance / length2;

				if (t1 < -inside1 || t1 > 1 + inside1 || t2 < -inside2 || t2 > 1 + inside2)
					return;

				var split1 = t1 > inside1 && t1 < 1 - inside1;
				var split2 = t2 > inside2 && t2 < 1 - inside2;

				if (split1 && split2)
				{
					// One cut on both edges, at the one point they share.
					var point = Weld(a + d1 * t1);
					splits.Add((i, t1, point));
					splits.Add((j, t2, point));
				}
				else if (split1)
				{
					// The second edge meets the first at one of its ends, so the first is cut
					// at that end.
					splits.Add((i, t1, t2 < 0.5f ? c : edgeTo[j]));
				}
				else if (split2)
				{
					// The first edge ends on the second. The second is cut at that exact end point
					// rather than at the computed crossing, so the pieces meet bit for bit.
					splits.Add((j, t2, t1 < 0.5f ? a : edgeTo[i]));
				}
			}
			else if (Mathf.Abs(Cross(d, d1)) <= tolerance * length1)
			{
				// Along one line: each edge is cut where the other's ends fall inside it.
				SplitOnLine(i, a, d1, c, tolerance);
				SplitOnLine(i, a, d1, edgeTo[j], tolerance);
				SplitOnLine(j, c, d2, a, tolerance);
				SplitOnLine(j, c, d2, edgeTo[i], tolerance);
			}
		}

		private static void SplitOnLine(int edge, Vector2 origin, Vector2 direction, Vector2 point, float tolerance)
		{
			var length = direction.magnitude;
			// Projects the point onto the edge as a parameter: 0 at origin and 1 at the far end.
			var t = Vector2.Dot(point - origin, direction) / (length * length);
			var inside = tolerance / length;

			if (t > inside && t < 1 - inside)
				splits.Add((edge, t, point));
		}

		/// <summary>
		/// Snaps a point to one already seen within the weld size, so edges whose endpoints
		/// round apart a little still share exactly where they meet.
		/// </summary>
		private static Vector2 Weld(Vector2 point)
		{
			var cell = new Vector2Int(
				Mathf.FloorToInt(point.x / weldSize),
				Mathf.FloorToInt(point.y / weldSize));

			for (int dx = -1; dx <= 1; dx++)
			{
				for (int dy = -1; dy <= 1; dy++)
				{
					if (!weldCells.TryGetValue(new Vector2Int(cell.x + dx, cell.y + dy), out var head))
						continue;

					// Each cell's points form a chain. weldCells holds the newest index, weldNext
					// the one before it, and -1 ends the chain.
					for (int p = head; p >= 0; p = weldNext[p])
					{
						// The first point found within reach wins, not the nearest, so which point
						// stands for a cluster depends on arrival order.
						if ((welded[p] - point).sqrMagnitude <= weldSize * weldSize)
							return welded[p];
					}
				}
			}

			// Nothing lies within reach: cells are as wide as the weld size, so the
			// nine-cell box above covers everything inside it.
			var key = new Vector2Int(cell.x, cell.y);
			weldNext.Add(weldCells.TryGetValue(key, out var first) ? first : -1);
			weldCells[key] = welded.Count;
			welded.Add(point);
			return point;
		}

		/// <summary>
		/// Buckets the edges by the horizontal bands their vertical extent covers, two
		/// passes counting them into place, so the winding test reads only the edges
		/// at the height it is standing at.
		/// </summary>
		private static void BuildBands(float low, float high)
		{
			var edges = edgeFrom.Count;
			// Uses about sqrt(edges) bands, so 100 edges give 10. A flat outline gets a zero
			// scale, which puts every edge in band 0.
			bands = Mathf.Max(1, Mathf.CeilToInt(Mathf.Sqrt(edges)));
			bandLow = low;
			bandHigh = high;
			bandScale = high > low ? bands / (high - low) : 0f;

			bandStart.Clear();
			for (int b = 0; b <= bands; b++) bandStart.Add(0);

			for (int e = 0; e < edges; e++)
			{
				for (int b = Band(Mathf.Min(edgeFrom[e].y, edgeTo[e].y)),
					last = Band(Mathf.Max(edgeFrom[e].y, edgeTo[e].y)); b <= last; b++)
				{
					// Counts go one slot ahead, so after the running sum bandStart[b] is where
					// band b begins and bandStart[bands] is the total. An edge spanning several
					// bands is listed in each.
					bandStart[b + 1]++;
				}
			}
			for (int b = 0; b < bands; b++) bandStart[b + 1] += bandStart[b];

			bandFill.Clear();
			// bandFill is each band's write cursor for the second pass.
			bandFill.AddRange(bandStart);
			bandEdges.Clear();
			for (int i = 0; i < bandStart[bands]; i++) bandEdges.Add(0);

			for (int e = 0; e < edges; e++)
			{
				for (int b = Band(Mathf.Min(edgeFrom[e].y, edgeTo[e].y)),
					last = Band(Mathf.Max(edgeFrom[e].y, edgeTo[e].y)); b <= last; b++)
				{
					bandEdges[bandFill[b]++] = e;
				}
			}
		}

		private static int Band(float y)
		{
			// Clamped so a y at the top of the bounds falls in the last band rather than one past
			// it.
			return Mathf.Clamp((int)((y - bandLow) * bandScale), 0, bands - 1);
		}

		/// <summary>
		/// The winding number of the edges around a point, counted along a ray through it
		/// over the edges of the band it falls in.
		/// </summary>
		private static int Winding(Vector2 point)
		{
			// Nothing winds around a point above or below the whole outline.
			if (point.y < bandLow || point.y > bandHigh) return 0;

			var winding = 0;

			// The band the point's height falls in is all that can cross the ray through it.
			var b = Band(point.y);

			for (int i = bandStart[b], last = bandStart[b + 1]; i < last; i++)
			{
				var e = bandEdges[i];
				var a = edgeFrom[e];
				var d = edgeTo[e];
				var cross = Cross(d - a, point - a);

				// An edge covers the height of its lower end but not its upper, so a vertex at the
				// ray's height counts once. An upward edge counts when the point lies left of it,
				// a downward edge when the point lies right.
				if (a.y <= point.y)
				{
					if (d.y > point.y && cross > 0)
						winding++;
				}
				else if (d.y <= point.y && cross < 0)
				{
					winding--;
				}
			}

			return winding;
		}

		private static bool Keep(Vector2 from, Vector2 to, float offset, FillRule rule)
		{
			var along = to - from;
			var length = along.magnitude;
			// Left-hand normal. A kept piece is turned so its filled side lies on its left.
			var normal = new Vector2(-along.y, along.x) / length;
			var middle = (from + to) * 0.5f;

			// The samples sit just either side of the piece's midpoint, closer on a short piece.
			var inside = Fills(Winding(middle + normal * Mathf.Min(offset, 0.1f * length)), rule);
			var outside = Fills(Winding(middle - normal * Mathf.Min(offset, 0.1f * length)), rule);

			// The same fill on both sides means the piece lies inside or outside the fill, not on
			// its border.
			if (inside == outside)
				return false;

			var piece = inside ? (from, to) : (to, from);

			// Identical pieces, such as stretches shared by edges along one line, are kept once.
			if (keptPieces.Add(piece))
			{
				keptFrom.Add(piece.Item1);
				keptTo.Add(piece.Item2);
			}

			return true;
		}

		private static bool Fills(int winding, FillRule rule)
		{
			// Even-odd reads the low bit, which also holds for negative windings in two's
			// complement.
			return rule == FillRule.NonZero ? winding != 0 : (winding & 1) != 0;
		}

		/// <summary>
		/// Reassembles the kept pieces into contours, walking each point's pieces in the
		/// order they arrive. Every point has as many pieces leaving as entering; anything
		/// else leaves the outline as it is.
		/// </summary>
		private static void Link(List<Vector2> points, List<int> ends)
		{
			ids.Clear();
			pieceFrom.Clear();
			pieceTo.Clear();
			balance.Clear();

			for (int i = 0; i < keptFrom.Count; i++)
			{
				// balance is out minus in per point, and Id grows it as new points appear.
				var from = Id(keptFrom[i]);
				var to = Id(keptTo[i]);
				pieceFrom.Add(from);
				pieceTo.Add(to);
				balance[from]++;
				balance[to]--;
			}

			// This returns before points and ends are cleared, so an unbalanced set leaves the
			// outline as it was.
			for (int i = 0; i < balance.Count; i++)
				if (balance[i] != 0) return;

			// Counting sort: a point's pieces land in its run of them, in the order the loop
			// above put them.
			next.Clear();
			for (int i = 0; i <= balance.Count; i++) next.Add(0);

			for (int i = 0; i < pieceFrom.Count; i++)
				next[pieceFrom[i] + 1]++;

			for (int i = 0; i < balance.Count; i++)
				next[i + 1] += next[i];

			leaving.Clear();
			for (int i = 0; i < pieceFrom.Count; i++) leaving.Add(0);

			cursor.Clear();
			cursor.AddRange(next);

			for (int i = 0; i < pieceFrom.Count; i++)
				leaving[cursor[pieceFrom[i]]++] = i;

			// next[p] becomes p's next unused leaving piece, which is how the walk below
			// tells what the point it ends at still owes before leaving again.
			used.Clear();
			for (int i = 0; i < pieceFrom.Count; i++) used.Add(false);

			points.Clear();
			ends.Clear();

			for (int start = 0; start < pieceFrom.Count; start++)
			{
				if (used[start]) continue;

				var loop = pieceFrom[start];
				var first = points.Count;
				var piece = start;

				while (true)
				{
					used[piece] = true;
					points.Add(keptFrom[piece]);

					var to = pieceTo[piece];
					// A contour closes the first time it returns to its start point. Pieces still
					// leaving that point start later contours.
					if (to == loop) break;

					// Skips pieces already taken as the start of an earlier walk, since the outer
					// loop picks those by index rather than through next.
					while (used[leaving[next[to]]])
						next[to]++;

					var follow = leaving[next[to]++];
					piece = follow;
				}

				// A contour of fewer than three points bounds nothing and is dropped.
				if (points.Count - first >= 3)
					ends.Add(points.Count);
				else
					points.RemoveRange(first, points.Count - first);
			}
		}

		/// <summary>
		/// An exact-match lookup, which relies on welding having made meeting points equal.
		/// </summary>
		private static int Id(Vector2 point)
		{
			if (ids.TryGetValue(point, out var id))
				return id;

			id = ids.Count;
			ids.Add(point, id);
			balance.Add(0);
			return id;
		}

		private static float Cross(Vector2 a, Vector2 b)
		{
			return a.x * b.y - a.y * b.x;
		}

		private static int Edges(int count, bool closed)
		{
			return closed ? count : count - 1;
		}

		private static int Point(int v, int count, bool closed)
		{
			// Past the end, a closed contour wraps to its first point and an open one clamps to
			// its last.
			return v < count ? v : (closed ? 0 : count - 1);
		}

		private static Vector2 Normalized(Vector2 point, Vector2 center, float invX, float invY)
		{
			return new Vector2((point.x - center.x) * invX, (point.y - center.y) * invY);
		}

		// Measured with the aspect restored, so lengths along both axes agree.
		private static float Length(Vector2 a, Vector2 b, Vector2 aspect, float invX, float invY)
		{
			// invX * aspect.x and invY * aspect.y both come to 1 / scale. For example, half (4, 2)
			// gives 0.25 on both axes.
			return new Vector2((b.x - a.x) * invX * aspect.x, (b.y - a.y) * invY * aspect.y).magnitude;
		}
	}
}
