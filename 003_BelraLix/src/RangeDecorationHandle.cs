using System;

namespace BelraLix
{
    /// <summary>One user's decoration layer on a text: the mesh it fills, drawn in its order and render order.</summary>
    public sealed class RangeDecorationHandle : IDisposable
    {
        private RangeDecorationHost host;

        internal RangeDecorationHandle(RangeDecorationHost host, RangeDecorationOrder order, int renderOrder)
        {
            this.host = host;
            Order = order;
            RenderOrder = renderOrder;
        }

        public RangeDecorationOrder Order { get; }
        public int RenderOrder { get; }
        public RangeDecorationMesh Mesh { get; } = new RangeDecorationMesh();

        /// <summary>Empties the mesh and redraws without it.</summary>
        public void Clear()
        {
            if (Mesh.QuadCount == 0) return;
            Mesh.Clear();
            host?.MarkDirty(Order);
        }

        /// <summary>The mesh changed: the layer is drawn again.</summary>
        public void MarkDirty() => host?.MarkDirty(Order);

        public void Dispose()
        {
            if (host == null) return;
            Mesh.Clear();
            host.Remove(this);
            host = null;
        }
    }
}
