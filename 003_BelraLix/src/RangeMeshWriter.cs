using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// Writes decoration rectangles given in layout space (x right and y down from the content box's
    /// top-left corner) into an owner's meshes, in the text's local space.
    /// </summary>
    internal struct RangeMeshWriter
    {
        private readonly IRangeDecorationMeshOwner owner;
        private readonly Vector2 offset;
        private bool complete;

        public RangeMeshWriter(IRangeDecorationMeshOwner owner, Vector2 offset)
        {
            this.owner = owner;
            this.offset = offset;
            complete = false;
        }

        /// <summary>A rectangle left to right from x0 to x1, top to bottom from y0 to y1, in layout space.</summary>
        public void Rect(RangeDecorationOrder order, float x0, float y0, float x1, float y1, in RangeDecorationPaint paint)
        {
            if (complete) throw new System.InvalidOperationException("The writer is complete.");
            owner.GetMesh(order).AddQuad(UnityEngine.Rect.MinMaxRect(offset.x + x0, offset.y - y1, offset.x + x1, offset.y - y0), paint.paint.color);
        }

        public void Complete() => complete = true;
    }
}
