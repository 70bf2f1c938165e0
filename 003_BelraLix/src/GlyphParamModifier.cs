using System;
using System.Collections.Generic;

namespace BelraLix
{
    /// <summary>
    /// A glyph modifier whose ranges each resolve their own parameters (<see cref="ResolveParams"/>):
    /// a code point keeps the index of its range's parameters, and <see cref="OnGlyph"/> gets them
    /// for every glyph with the text's animation phase in seconds. Animated: the text redraws its
    /// mesh every frame while one is enabled.
    /// </summary>
    [Serializable]
    public abstract partial class GlyphParamModifier<TParams> : GlyphModifier<int>, IPhaseModifier where TParams : struct
    {
        [NonSerialized] private readonly List<TParams> resolved = new List<TParams>();

        public bool IsAnimating => IsInitialized;

        protected abstract TParams ResolveParams(in RangeApplyContext context);

        protected abstract void OnGlyph(UniTextMeshGenerator gen, int cluster, in TParams p, float phase);

        protected void MarkParamsDirty(StateMember member) => MarkMeshDirty(member);

        protected override void BeforeApply() => resolved.Clear();

        protected sealed override void DoApply(in RangeApplyContext context)
        {
            resolved.Add(ResolveParams(in context));
            // Slots hold the parameters' index plus one, so 0 stays "no range".
            attribute.FillRange(context.Segment.Range, resolved.Count);
        }

        protected sealed override Action GetOnGlyphCallback() => RunOnGlyph;

        private void RunOnGlyph()
        {
            UniTextMeshGenerator generator = uniText.MeshGenerator;
            int cluster = generator.currentCluster;
            if ((uint)cluster >= (uint)attribute.Count) return;
            int index = attribute[cluster] - 1;
            if ((uint)index >= (uint)resolved.Count) return;
            TParams p = resolved[index];
            OnGlyph(generator, cluster, in p, uniText.PhaseTime);
        }
    }
}
