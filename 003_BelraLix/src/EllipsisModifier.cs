using System;
using System.Collections.Generic;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// Cuts text that overflows its box and marks the cut with an ellipsis (…): a line wider than
    /// the box is cut where the ellipsis still fits, lines below the box are hidden and the last
    /// line shown ends in an ellipsis when text follows it. Each build measures the cuts anew
    /// (<see cref="Cuts"/>) once the lines are laid out.
    /// </summary>
    [Serializable]
    [TypeGroup("Layout", 4)]
    [TypeDescription("Cuts overflowing text and ends it with an ellipsis.")]
    public partial class EllipsisModifier : BaseModifier
    {
        private const int EllipsisCodepoint = 0x2026;

        /// <summary>Where a line is cut: its index, the first hidden cluster, the layout x the shown text ends at and the last glyph kept (-1 for none).</summary>
        public struct Cut
        {
            public int line;
            public int cluster;
            public float x;
            public int glyph;
        }

        [NonSerialized] private readonly List<Cut> cuts = new List<Cut>();
        [NonSerialized] private bool applied;
        [NonSerialized] private Action measureCallback;
        [NonSerialized] private Action ellipsisCallback;

        /// <summary>The cuts of the last build.</summary>
        protected ReadOnlySpan<Cut> Cuts => System.Runtime.InteropServices.CollectionsMarshal.AsSpan(cuts);

        /// <summary>Whether an ellipsis marks each cut.</summary>
        protected virtual bool ShowEllipsis => true;

        protected override void OnEnable()
        {
            uniText.BeforeGenerateMesh.Subscribe(measureCallback ??= Measure);
            uniText.MeshGenerator.onMainPassComplete.Subscribe(ellipsisCallback ??= AddEllipses);
        }

        protected override void OnDisable()
        {
            uniText.BeforeGenerateMesh.Unsubscribe(measureCallback);
            uniText.MeshGenerator.onMainPassComplete.Unsubscribe(ellipsisCallback);
            cuts.Clear();
            // The glyphs hidden by the cuts come back with a fresh layout.
            uniText.SetDirty(UniTextDirty.Layout);
        }

        protected override void BeforeApply() => applied = false;

        protected override void OnApply(in RangeApplyContext context) => applied = true;

        /// <summary>Marks the mesh dirty for a change that shows only while needed.</summary>
        protected void MarkRenderDirty(bool needed, StateMember member)
        {
            if (needed) MarkMeshDirty(member);
        }

        /// <summary>Runs once the cuts of a build are measured, before the mesh is built.</summary>
        private protected virtual void MarkCuts()
        {
        }

        private void Measure()
        {
            cuts.Clear();
            if (applied)
            {
                Rect rect = uniText.rectTransform.rect;
                Vector4 padding = uniText.Padding;
                uniText.TextProcessor.Truncate(rect.width - padding.x - padding.z, rect.height - padding.y - padding.w,
                    ShowEllipsis ? EllipsisWidth() : 0f, cuts);
            }
            MarkCuts();
        }

        // The ellipsis's advance in the text's first font at the text's size.
        private float EllipsisWidth()
        {
            if (!TryEllipsis(0, out UniTextFont.Core font, out uint glyph)) return 0f;
            return font.GetAdvance(glyph) * uniText.CurrentFontSize * uniText.FontProvider.GetScale(0) / font.UnitsPerEm;
        }

        private bool TryEllipsis(int fontId, out UniTextFont.Core font, out uint glyph)
        {
            UniTextFontProvider fonts = uniText.FontProvider;
            font = fonts != null && fontId < fonts.FontCount ? fonts.GetFont(fontId)?.Runtime : null;
            glyph = 0;
            return font != null && font.TryGetGlyph(EllipsisCodepoint, out glyph);
        }

        // An ellipsis glyph at each cut, on the cut line's baseline, in the kept glyph's font and size.
        private void AddEllipses()
        {
            if (!ShowEllipsis || cuts.Count == 0) return;
            PositionedGlyph[] glyphs = uniText.Buffers.positionedGlyphs.data;
            foreach (Cut cut in cuts)
            {
                TextLine line = uniText.Buffers.lines[cut.line];
                PositionedGlyph kept = cut.glyph >= 0 ? glyphs[cut.glyph] : default;
                int fontId = cut.glyph >= 0 ? kept.fontId : 0;
                if (!TryEllipsis(fontId, out _, out uint glyph)) continue;
                var ellipsis = new PositionedGlyph
                {
                    fontId = fontId, glyphId = glyph, cluster = cut.cluster, line = cut.line, left = cut.x, baseline = line.baseline,
                    fontSize = cut.glyph >= 0 ? kept.fontSize : uniText.CurrentFontSize,
                };
                uniText.MeshGenerator.AddGlyph(uniText.FontProvider, uniText.RenderMode, in ellipsis, uniText.color);
            }
        }
    }
}
