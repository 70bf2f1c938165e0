using System;
using System.Collections.Generic;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// Base of the modifiers that show named media in the line: a self-closing tag such as
    /// <c>&lt;obj=name/&gt;</c> leaves one replacement cluster, the name is looked up in the
    /// <see cref="Catalog"/> and layered with the override of that name, and the cluster takes the
    /// media's advance and shows no glyph. A name the catalog does not hold is left out: its cluster
    /// takes no room and shows nothing.
    /// </summary>
    [Serializable]
    public abstract class InlineMediaModifier<TEntry, TOverride> : BaseModifier, IInlineMediaModifier
        where TEntry : InlineMedia
        where TOverride : InlineMediaOverride
    {
        /// <summary>An entry with its override applied: what one cluster shows, in em.</summary>
        protected struct ResolvedMedia
        {
            public TEntry entry;
            public Vector2 size;
            public Vector2 bearingOffset;
            public Vector2 pivot;
            public float rotation;
            public float advance;
        }

        [Tooltip("Per-name overrides of the entries' size, offset, advance, pivot and rotation.")]
        [SerializeReference] private List<TOverride> overrides = new List<TOverride>();

        [NonSerialized] private readonly Dictionary<int, ResolvedMedia> clusterMedia = new Dictionary<int, ResolvedMedia>();
        [NonSerialized] private readonly List<int> placeholders = new List<int>();
        [NonSerialized] private readonly HashSet<TEntry> watched = new HashSet<TEntry>();
        [NonSerialized] private Action shapedCallback;
        [NonSerialized] private Action hideCallback;
        [NonSerialized] private StateChangedHandler entryChangedCallback;

        /// <summary>Where names are looked up.</summary>
        protected abstract INamedCatalog<TEntry> Catalog { get; }

        /// <summary>Whether the entry has anything to show.</summary>
        protected abstract bool HasRenderable(TEntry entry);

        public List<TOverride> Overrides => overrides;

        /// <summary>The media of each cluster the last pass resolved, by code point index.</summary>
        protected IReadOnlyDictionary<int, ResolvedMedia> ClusterMedia => clusterMedia;

        /// <summary>What a change of an entry's or override's member makes stale: layout by default.</summary>
        protected virtual UniTextDirty MemberStage(StateMember member) =>
            member == InlineMedia.Members.Name || member == InlineMediaOverride.Members.Key ? UniTextDirty.Text : UniTextDirty.Layout;

        protected override void OnEnable()
        {
            shapedCallback ??= ApplyAdvances;
            hideCallback ??= HidePlaceholders;
            uniText.TextProcessor.Shaped.Subscribe(shapedCallback, 0);
            uniText.MeshGenerator.onRebuildStart.Subscribe(hideCallback, -1);
            uniText.MeshGenerator.captureGlyphGeometry = true;
            RebindCatalog(null, Catalog);
        }

        protected override void OnDisable()
        {
            uniText.TextProcessor.Shaped.Unsubscribe(shapedCallback);
            uniText.MeshGenerator.onRebuildStart.Unsubscribe(hideCallback);
            RebindCatalog(Catalog, null);
            UnwatchEntries();
        }

        protected override void BeforeApply()
        {
            clusterMedia.Clear();
            placeholders.Clear();
        }

        protected override void OnApply(in RangeApplyContext context)
        {
            TextRange range = context.Segment.Range;
            if (range.length <= 0) return;
            int cluster = range.start;
            placeholders.Add(cluster);
            var reader = context.Parameters.GetReader();
            string name = reader.TryGetSlot(0, out ReadOnlySpan<char> token) ? token.Trim().ToString() : null;
            INamedCatalog<TEntry> catalog = Catalog;
            if (catalog == null || !catalog.TryGet(name, out TEntry entry) || entry == null) return;
            Watch(entry);
            clusterMedia[cluster] = Resolve(entry, name);
        }

        private ResolvedMedia Resolve(TEntry entry, string name)
        {
            var media = new ResolvedMedia
            {
                entry = entry, size = entry.Size, bearingOffset = entry.BearingOffset, pivot = entry.Pivot,
                rotation = entry.Rotation, advance = entry.Advance,
            };
            if (overrides == null) return media;
            foreach (TOverride layer in overrides)
            {
                if (layer == null || !string.Equals(layer.Key, name, StringComparison.OrdinalIgnoreCase)) continue;
                // NaN in an override means the entry's own value.
                media.size = Inherit(layer.Size, media.size);
                media.bearingOffset = Inherit(layer.BearingOffset, media.bearingOffset);
                media.pivot = Inherit(layer.Pivot, media.pivot);
                if (!float.IsNaN(layer.Rotation)) media.rotation = layer.Rotation;
                if (!float.IsNaN(layer.Advance)) media.advance = layer.Advance;
                break;
            }
            return media;
        }

        private static Vector2 Inherit(Vector2 value, Vector2 inherited) =>
            new Vector2(float.IsNaN(value.x) ? inherited.x : value.x, float.IsNaN(value.y) ? inherited.y : value.y);

        // The replacement cluster is as wide as the media's advance (em); a left-out name takes none.
        private void ApplyAdvances()
        {
            if (placeholders.Count == 0) return;
            UniTextBuffers b = uniText.Buffers;
            for (int g = 0; g < b.shapedGlyphs.count; g++)
            {
                ref ShapedGlyph glyph = ref b.shapedGlyphs.data[g];
                if (!placeholders.Contains(glyph.cluster)) continue;
                glyph.advanceX = clusterMedia.TryGetValue(glyph.cluster, out ResolvedMedia media) ? media.advance : 0f;
                glyph.offsetX = glyph.offsetY = 0f;
            }
        }

        // The replacement character's own glyph is never drawn.
        private void HidePlaceholders()
        {
            if (placeholders.Count == 0) return;
            UniTextBuffers b = uniText.Buffers;
            for (int g = 0; g < b.positionedGlyphs.count; g++)
            {
                ref PositionedGlyph glyph = ref b.positionedGlyphs.data[g];
                if (placeholders.Contains(glyph.cluster)) glyph.invisible = true;
            }
        }

        /// <summary>Moves the catalog change subscription from the previous provider to the current one.</summary>
        protected void RebindCatalog(INamedCatalog<TEntry> previous, INamedCatalog<TEntry> current)
        {
            entryChangedCallback ??= OnEntryChanged;
            if (previous is IStateChangeSource old) old.Changed -= entryChangedCallback;
            if (current is IStateChangeSource next && uniText != null) next.Changed += entryChangedCallback;
            UnwatchEntries();
        }

        /// <summary>A change inside the provider can rename or replace entries: the text is resolved again.</summary>
        protected void OnProviderStateChanged(IStateChangeSource source, in StateChange change) => MarkTextDirty();

        protected void MarkTextDirty() => uniText?.SetDirty(UniTextDirty.Text);

        private void Watch(TEntry entry)
        {
            entryChangedCallback ??= OnEntryChanged;
            if (watched.Add(entry)) entry.Changed += entryChangedCallback;
        }

        private void UnwatchEntries()
        {
            foreach (TEntry entry in watched) entry.Changed -= entryChangedCallback;
            watched.Clear();
        }

        private void OnEntryChanged(IStateChangeSource source, in StateChange change) => uniText?.SetDirty(MemberStage(change.Member));
    }
}
