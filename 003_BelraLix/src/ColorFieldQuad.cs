using System;
using UnityEngine;

namespace BelraLix
{
	/// <summary>
	/// Writes one glyph quad of a COLOR_FIELD output mesh: the source quad, inset by the field's
	/// padding and grown to a square extent plus a small margin, with the field's aspect, handle,
	/// glyph height and cluster written into its UVs.
	/// </summary>
	internal static class ColorFieldQuad
	{
		public static void Write(
			Span<Vector3> srcVerts,
			float cluster,
			Span<Vector3> dstVerts,
			Span<Vector4> dstUv0,
			Span<Vector4> dstUv1,
			int src,
			int dst,
			in UniTextMeshGenerator.ColorFaceField field)
		{
			// Quad vertex order: 0 origin, 1 origin + y axis, 3 origin + x axis.
			Vector3 o = srcVerts[src];
			Vector3 b = srcVerts[src + 1];
			Vector3 c = srcVerts[src + 3];
			// Both components of each edge are kept, so rotated or sheared quads keep their shape.
			float xs = c.x - o.x;
			float xsY = c.y - o.y;
			float ys = b.x - o.x;
			float ysY = b.y - o.y;

			// Inset the box by the field's padding along each of its own axes.
			float originX = o.x + xs * @field.padFracX + ys * @field.padFracY;
			float originY = o.y + xsY * @field.padFracX + ysY * @field.padFracY;
			// Padding is removed from both sides: a padFracX of 0.1 leaves 0.8 of the width.
			float xSpanX = xs * (1f - 2f * @field.padFracX);
			float xSpanY = xsY * (1f - 2f * @field.padFracX);
			float ySpanX = ys * (1f - 2f * @field.padFracY);
			float ySpanY = ysY * (1f - 2f * @field.padFracY);

			// Grow to a square of side max(aspect, 1), plus a small margin on every edge.
			const float margin = 0.02f;
			float aspect = @field.aspect;
			// With aspect 2, horizontalGrow is 0.02 and verticalGrow is 0.52. With aspect 0.5,
			// overflow is 1, horizontalGrow is 0.27 and verticalGrow is 0.02.
			float overflow = aspect > 1f ? aspect : 1f;
			float horizontalGrow = (overflow - aspect) * 0.5f + margin;
			float verticalGrow = (overflow - 1f) * 0.5f + margin;
			// Divides by aspect because xSpan covers aspect field units, so aspect must be
			// non-zero. With aspect 2, xOuter is 1.02.
			float outX = horizontalGrow / aspect;
			float xOuter = (aspect + 2f * horizontalGrow) / aspect;
			float yOuter = 1f + 2f * verticalGrow;
			float outOriginX = originX - xSpanX * outX - ySpanX * verticalGrow;
			float outOriginY = originY - xSpanY * outX - ySpanY * verticalGrow;
			float z = o.z;

			// Output order matches the source: 0 origin, 1 +y, 2 +y+x, 3 +x.
			dstVerts[dst] = new Vector3(outOriginX, outOriginY, z);
			dstVerts[dst + 1] = new Vector3(
				outOriginX + ySpanX * yOuter, outOriginY + ySpanY * yOuter, z);
			dstVerts[dst + 2] = new Vector3(
				outOriginX + ySpanX * yOuter + xSpanX * xOuter,
				outOriginY + ySpanY * yOuter + xSpanY * xOuter,
				z);
			dstVerts[dst + 3] = new Vector3(
				outOriginX + xSpanX * xOuter, outOriginY + xSpanY * xOuter, z);

			float handle = @field.handle;
			float glyphH = @field.glyphH;
			// Field coordinates go past 0..aspect by horizontalGrow and past 0..1 by verticalGrow,
			// matching the grown vertices.
			dstUv0[dst] = new Vector4(-horizontalGrow, -verticalGrow, handle, glyphH);
			dstUv0[dst + 1] = new Vector4(-horizontalGrow, 1f + verticalGrow, handle, glyphH);
			dstUv0[dst + 2] = new Vector4(aspect + horizontalGrow, 1f + verticalGrow, handle, glyphH);
			dstUv0[dst + 3] = new Vector4(aspect + horizontalGrow, -verticalGrow, handle, glyphH);
			// w is 0 on the origin edge (vertices 0 and 1) and 1 on the far x edge (vertices 2 and
			// 3).
			dstUv1[dst] = new Vector4(aspect, 0f, cluster, 0f);
			dstUv1[dst + 1] = new Vector4(aspect, 0f, cluster, 0f);
			dstUv1[dst + 2] = new Vector4(aspect, 0f, cluster, 1f);
			dstUv1[dst + 3] = new Vector4(aspect, 0f, cluster, 1f);
		}
	}
}
