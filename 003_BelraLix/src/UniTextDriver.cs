using System.Collections.Generic;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// Plays <see cref="UniTextDriverClip"/>s on a text at a time the caller gives (a timeline, or code):
    /// a clip is active from its start for its length; each member range of its query ramps the target
    /// parameter from From to To over the member duration, eased, member i starting i staggers later.
    /// Outside a clip's span the parameter is left as authored.
    /// </summary>
    [AddComponentMenu("BelraLix/UniText/UniText Driver")]
    public sealed class UniTextDriver : MonoBehaviour
    {
        [SerializeField] private UniText target;
        [SerializeReference] private List<UniTextDriverClip> clips = new List<UniTextDriverClip>();

        private readonly List<(RangeIdentity identity, TextRange range)> members = new List<(RangeIdentity, TextRange)>();

        public UniText Target
        {
            get => target;
            set => target = value;
        }

        public List<UniTextDriverClip> Clips => clips;

        /// <summary>The time last evaluated, in seconds of the driver's timeline.</summary>
        public float Time { get; private set; }

        public void Evaluate(float time)
        {
            Time = time;
            if (target == null) return;
            UniTextRanges ranges = UniTextRanges.For(target);
            ranges.ClearDriven(this);
            foreach (UniTextDriverClip clip in clips)
            {
                if (clip == null || clip.Disabled) continue;
                members.Clear();
                clip.Query?.Collect(target, FindModifier(clip.TargetNode), members);
                float local = time - clip.Start;
                if (local < 0f || local > clip.Length(members.Count)) continue;
                for (int i = 0; i < members.Count; i++)
                {
                    float memberTime = local - clip.Stagger * i;
                    float progress = clip.MemberDuration > 0f ? Mathf.Clamp01(memberTime / clip.MemberDuration) : memberTime >= 0f ? 1f : 0f;
                    ranges.Drive(this, clip.TargetNode, clip.ParameterId, members[i].identity, clip.From, clip.To,
                        clip.Easing.Evaluate(progress), clip.Composition, clip.Priority);
                }
            }
            target.SetDirty(UniTextDirty.Text);
        }

        private void OnDisable()
        {
            if (target == null || !UniTextRanges.TryGet(target, out UniTextRanges ranges)) return;
            ranges.ClearDriven(this);
            target.SetDirty(UniTextDirty.Text);
        }

        private BaseModifier FindModifier(StateNodeId node)
        {
            foreach (UniTextStyle style in target.StyleList)
                if (style?.modifiers != null)
                    foreach (BaseModifier modifier in style.modifiers)
                        if (modifier != null && modifier.NodeId == node) return modifier;
            return null;
        }
    }
}
