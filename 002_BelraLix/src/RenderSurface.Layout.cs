using System;
using UnityEngine;

namespace BelraLix
{
    public sealed partial class RenderSurface
    {
        /// <summary>
        /// Gives the surface a texture of the layout's capacity, in half float when <paramref name="hdr"/>, and
        /// takes the layout as its own. True when the texture was allocated or created anew, so its contents are
        /// undefined until cleared; false when the texture in place already fits and keeps what it holds.
        /// </summary>
        internal bool Ensure(in RasterLayout layout, bool hdr)
        {
            // A default layout has no texels; RasterLayout's constructor never makes one.
            if (layout.Capacity.x <= 0 || layout.Capacity.y <= 0)
                throw new ArgumentException($"Surface '{name}' cannot hold a layout without texels.", nameof(layout));
            bool allocated = Allocate(layout.Capacity, hdr);
            // Set after Allocate, whose Dispose resets the layout when it reallocates.
            Layout = layout;
            return allocated;
        }
    }
}
