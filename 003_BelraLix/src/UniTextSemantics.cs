using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;

namespace BelraLix
{
    /// <summary>
    /// The accessible structure of one text: what its semantic modifiers said of its ranges, one entry
    /// per range, in text order. Each change marks the screen reader's structure changed.
    /// </summary>
    public sealed class UniTextSemantics
    {
        private static readonly ConditionalWeakTable<UniText, UniTextSemantics> registry = new ConditionalWeakTable<UniText, UniTextSemantics>();

        private readonly UniText owner;
        private readonly List<SemanticModifier> modifiers = new List<SemanticModifier>();
        private readonly List<SemanticApplication> entries = new List<SemanticApplication>();
        private bool dirty = true;

        private UniTextSemantics(UniText owner) => this.owner = owner;

        /// <summary>The text's semantics, made on first use.</summary>
        public static UniTextSemantics For(UniText text)
        {
            if (text == null) throw new ArgumentNullException(nameof(text));
            return registry.GetValue(text, static t => new UniTextSemantics(t));
        }

        public static bool TryGet(UniText text, out UniTextSemantics semantics)
        {
            semantics = null;
            return text is not null && registry.TryGetValue(text, out semantics);
        }

        public void Register(SemanticModifier modifier)
        {
            if (modifier == null || modifiers.Contains(modifier)) return;
            modifiers.Add(modifier);
            MarkApplicationsDirty();
        }

        public void Unregister(SemanticModifier modifier)
        {
            if (modifiers.Remove(modifier)) MarkApplicationsDirty();
        }

        public void MarkApplicationsDirty()
        {
            dirty = true;
            ScreenReader.MarkStructureChanged();
        }

        /// <summary>
        /// One entry per range in text order. Where modifiers describe the same range, the higher
        /// priority wins, the later registered on a tie; a label left to the text is the range's shown text.
        /// </summary>
        public IReadOnlyList<SemanticApplication> Entries
        {
            get
            {
                if (dirty) Collect();
                return entries;
            }
        }

        private void Collect()
        {
            dirty = false;
            entries.Clear();
            var byIdentity = new Dictionary<RangeIdentity, int>();
            foreach (SemanticModifier modifier in modifiers)
            {
                foreach (SemanticApplication application in modifier.Applications)
                {
                    SemanticApplication entry = application;
                    if (entry.deriveLabel) entry.label = ShownText(entry.segment.Range);
                    if (byIdentity.TryGetValue(entry.identity, out int at))
                    {
                        if (entry.priority >= entries[at].priority) entries[at] = entry;
                        continue;
                    }
                    byIdentity.Add(entry.identity, entries.Count);
                    entries.Add(entry);
                }
            }
            entries.Sort((a, b) => a.segment.Range.start != b.segment.Range.start
                ? a.segment.Range.start.CompareTo(b.segment.Range.start) : b.segment.Range.length.CompareTo(a.segment.Range.length));
        }

        private string ShownText(TextRange range)
        {
            UniTextBuffers buffers = owner.Buffers;
            var text = new StringBuilder(range.length);
            int end = Math.Min(range.start + range.length, buffers.codepoints.count);
            for (int i = Math.Max(0, range.start); i < end; i++) text.Append(char.ConvertFromUtf32(buffers.codepoints.data[i]));
            return text.ToString();
        }
    }
}
