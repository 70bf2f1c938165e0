/*
 * Builds the underline for an in-progress IME composition as decoration geometry drawn above the
 * text. The constructor takes a share of the text's range geometry and a decoration handle, and
 * Dispose gives both back. Render rebuilds the whole underline on each call: it turns each
 * clause's UTF-16 bounds into codepoint positions, shifts them by the rendered start, and passes
 * them to Underline through one shared writer. The writer reaches the mesh through GetMesh, which
 * returns the handle's mesh.
 */
using System;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// Draws the underline of an IME composition, one stroke per clause, with the target clause drawn at double thickness.
    /// </summary>
    internal sealed partial class CompositionUnderlineLayer : IRangeDecorationMeshOwner, IDisposable
    {
        private const float ThicknessEm = 0.05f;
        private const float OffsetEm = 0.08f;

        private readonly UniTextBase text;
        private readonly RangeGeometryIndex geometry;
        private readonly RangeDecorationHandle handle;

        public CompositionUnderlineLayer(UniTextBase text)
        {
            this.text = text;
            geometry = RangeGeometryIndex.For(text);
            // The flag passed here must match the one passed to Release in Dispose, so the retain
            // and release calls pair up.
            geometry.Retain(expandSelectionSpacesForHitTests: false);
            handle = RangeDecorationHost.For(text).Acquire(RangeDecorationOrder.Above, renderOrder: 100);
        }

        public void Render(int renderedStart, in CompositionOverlay overlay)
        {
            handle.Clear();

            float fontSize = text.CurrentFontSize;
            // The stroke is never thinner than one unit. At font size 12 the base value is 0.6, so
            // it rises to 1; at font size 40 it is 2.
            float thickness = Mathf.Max(1f, fontSize * ThicknessEm);
            // The underline uses the text colour.
            RangeDecorationPaint paint = new RangeDecorationPaint(TextPaint.Solid(((UnityEngine.UI.Graphic)text).color), -1);
            var writer = new RangeMeshWriter(this, text.MeshLocalOffset);

            try
            {
                bool emitted = false;
                // With no clause data, one stroke covers the whole composition and gets no
                // vertical offset.
                if (overlay.clauseCount == 0)
                {
                    emitted = Underline(ref writer, paint, renderedStart, renderedStart + overlay.codepointCount, thickness, 0f, fontSize);
                }
                else
                {
                    // The offset applies only when there are several clauses, and half of it is
                    // passed on. At a thickness of 2, that is an offset of 1.
                    float offset = overlay.clauseCount > 1 ? thickness : 0f;
                    ReadOnlySpan<char> chars = new ReadOnlySpan<char>(overlay.textBuffer, 0, overlay.textLength);
                    int charAt = 0;
                    int codepointAt = 0;
                    for (int i = 0; i < overlay.clauseCount; i++)
                    {
                        CompositionClause clause = overlay.clauses[i];
                        // Clause offsets must come in ascending order, because Advance only moves
                        // forward from the previous position.
                        int from = Advance(chars, ref charAt, ref codepointAt, clause.startOffset);
                        int to = Advance(chars, ref charAt, ref codepointAt, clause.endOffset);

                        // The target clause is drawn at double thickness; the other clauses use the base thickness.
                        float weight = clause.style == CompositionClauseStyle.TargetConverted || clause.style == CompositionClauseStyle.TargetNotConverted
                            ? thickness * 2f
                            : thickness;

                        emitted |= Underline(ref writer, paint, renderedStart + from, renderedStart + to, weight, offset * 0.5f, fontSize);
                    }
                }

                writer.Complete();
                // The mesh is marked for redraw only when some stroke was written. An empty result
                // stays cleared.
                if (emitted)
                {
                    handle.MarkDirty();
                }
            }
            catch
            {
                // On failure the writer is still completed and the handle cleared before
                // rethrowing, so no half-built underline stays visible.
                writer.Complete();
                handle.Clear();
                throw;
            }
        }

        public void Dispose()
        {
            handle.Dispose();
            geometry.Release(expandSelectionSpacesForHitTests: false);
        }

        RangeDecorationMesh IRangeDecorationMeshOwner.GetMesh(RangeDecorationOrder order)
        {
            // The same mesh is returned whatever order is requested.
            return handle.Mesh;
        }

        // Converts a UTF-16 offset in the composition text into a codepoint offset, continuing from the previous position.
        private static int Advance(ReadOnlySpan<char> chars, ref int charAt, ref int codepointAt, int charOffset)
        {
            // Clamping keeps positions moving forward and in bounds. For "a😀b", an end offset of 3
            // counts the surrogate pair once, giving codepoint 2.
            charOffset = Mathf.Clamp(charOffset, charAt, chars.Length);
            codepointAt += UnicodeData.CountCodepoints(chars.Slice(charAt, charOffset - charAt));
            charAt = charOffset;
            return codepointAt;
        }
    }
}
