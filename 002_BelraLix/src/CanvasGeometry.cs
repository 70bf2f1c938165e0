// The authored-geometry half of canvas capture: the revisions by which producers that own their CanvasRenderer tell
// captures their mesh changed.
#region Usings

using System;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace BelraLix
{
    /// <summary>Authored-geometry API for producers that own their CanvasRenderer.</summary>
    public static class CanvasGeometry
    {
        /// <summary>
        /// Entries go away with their renderer. Publish advances a revision only after a capture
        /// has created one.
        /// </summary>
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<CanvasRenderer, Revision> revisions = new();

        internal sealed class Revision
        {
            internal uint? Value;
        }

        /// <summary>
        ///     Assign geometry authored in the owned Canvas' root space. Do not put localToWorldMatrix in the mesh;
        ///     BelraLix applies the renderer's placement while capturing.
        /// </summary>
        public static void SetMesh(CanvasRenderer renderer, Mesh mesh)
        {
            if (renderer == null)
            {
                throw new ArgumentNullException(nameof(renderer));
            }

            renderer.SetMesh(mesh);
            Publish(renderer);
        }

        public static void Clear(CanvasRenderer renderer)
        {
            if (renderer == null)
            {
                throw new ArgumentNullException(nameof(renderer));
            }

            renderer.Clear();
            Publish(renderer);
        }

        /// <summary>Notify after mutating the same mesh reference previously assigned by SetMesh.</summary>
        public static void NotifyChanged(CanvasRenderer renderer)
        {
            if (renderer == null)
            {
                throw new ArgumentNullException(nameof(renderer));
            }

            Publish(renderer);
        }

        internal static void SetMesh(CanvasRenderer renderer, Mesh mesh, Revision revision)
        {
            renderer.SetMesh(mesh);
            Advance(revision);
        }

        static void Publish(CanvasRenderer renderer)
        {
            if (revisions.TryGetValue(renderer, out var revision))
            {
                Advance(revision);
            }
        }

        static void Advance(Revision revision)
        {
            // The value is null until the first publish, which sets it to 1.
            revision.Value = (revision.Value ?? 0u) + 1u;
        }

        internal static void Rebuild(Graphic graphic)
        {
            // Unity's public UpdateGeometry short-circuits while renderer.cull is set.
            var renderer = graphic.canvasRenderer;
            var cull = renderer.cull;
            renderer.cull = false;
            try
            {
                graphic.Rebuild(CanvasUpdate.PreRender);
            }
            finally
            {
                if (renderer != null)
                {
                    // Cull is restored even when the rebuild throws.
                    renderer.cull = cull;
                }
            }
        }

        internal static Revision GetRevision(CanvasRenderer renderer)
        {
            return revisions.GetValue(renderer, _ => new Revision());
        }
    }
}
