/*
 * Stores decoration quads as four corners with four matching colours, in parallel lists. It writes
 * them into a UI VertexHelper as two triangles per quad.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BelraLix
{
    /// <summary>The quads one decoration layer draws, in the text's local space.</summary>
    public sealed class RangeDecorationMesh
    {
        private readonly List<Vector3> corners = new List<Vector3>();
        private readonly List<Color32> colors = new List<Color32>();

        /// <summary>
        /// Each AddQuad adds exactly four corners.
        /// </summary>
        public int QuadCount => corners.Count / 4;

        public void Clear()
        {
            corners.Clear();
            colors.Clear();
        }

        /// <summary>A filled rectangle: bottom-left, top-left, top-right, bottom-right.</summary>
        public void AddQuad(Rect rect, Color32 color)
        {
            corners.Add(new Vector3(rect.xMin, rect.yMin));
            corners.Add(new Vector3(rect.xMin, rect.yMax));
            corners.Add(new Vector3(rect.xMax, rect.yMax));
            corners.Add(new Vector3(rect.xMax, rect.yMin));
            for (int i = 0; i < 4; i++) colors.Add(color);
        }

        internal void WriteTo(VertexHelper vertices)
        {
            for (int q = 0; q < corners.Count; q += 4)
            {
                // Read before adding, so the indices refer to this quad's vertices even when the
                // helper already holds others. For example, with 4 earlier vertices, first is 4
                // and the triangles are 4,5,6 and 6,7,4.
                int first = vertices.currentVertCount;
                for (int i = 0; i < 4; i++) vertices.AddVert(corners[q + i], colors[q + i], Vector4.zero);
                // Corners go bottom-left, top-left, top-right, bottom-right, so the two triangles
                // meet on the bottom-left to top-right diagonal.
                vertices.AddTriangle(first, first + 1, first + 2);
                vertices.AddTriangle(first + 2, first + 3, first);
            }
        }
    }
}
