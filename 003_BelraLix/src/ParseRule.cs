using System;
using System.Threading;

namespace BelraLix
{
    /// <summary>
    /// Finds one kind of markup in the source text. The text processor offers every position
    /// whose char is one of <see cref="MarkupTriggers"/> (every position when null) to
    /// <see cref="TryMatch"/> in priority order, highest first; a rule that matches adds its
    /// ranges and returns where the markup ends, so scanning resumes there. <see cref="Finalize"/>
    /// runs once at the end of the text, for elements still open.
    /// </summary>
    [Serializable]
    [StateSource]
    public abstract class ParseRule
    {
        private static int lastRuntimeId;

        [NonSerialized] private int runtimeId;
        [NonSerialized] private TextSnapshot snapshot;

        /// <summary>Raised when a setting of the rule changes, so texts using it parse again.</summary>
        [field: NonSerialized]
        public event Action Changed;

        /// <summary>Rules of higher priority are offered a position first.</summary>
        public virtual int Priority => 0;

        /// <summary>The chars that can start this rule's markup; null offers every position.</summary>
        public virtual string MarkupTriggers => null;

        /// <summary>The chars that, typed in an editor, can complete this rule's markup.</summary>
        public virtual string TypingTriggers => MarkupTriggers;

        /// <summary>The word the rule's markup is written with, such as a command name.</summary>
        public virtual string SourceToken => null;

        /// <summary>Whether <see cref="Apply"/> can wrap content in this rule's markup.</summary>
        public virtual bool CanWrap => false;

        /// <summary>What the rule parses under, such as "tag:b"; null when it cannot be selected.</summary>
        public virtual string Identity => null;

        /// <summary>A standalone rule's ranges only stand for text: no modifier applies to them.</summary>
        public virtual bool IsStandalone => false;

        /// <summary>The char that makes the next markup char literal, '\0' for none.</summary>
        public virtual char EscapePrefix => '\0';

        public bool ProvidesLiteralEscape => EscapePrefix != '\0';

        /// <summary>The chars a scan stops at for this rule: its triggers and its escape prefix.</summary>
        public string ScanTriggers => ProvidesLiteralEscape ? MarkupTriggers + EscapePrefix : MarkupTriggers;

        public RangeSourceId RuntimeId
        {
            get
            {
                if (runtimeId == 0) Interlocked.CompareExchange(ref runtimeId, Interlocked.Increment(ref lastRuntimeId), 0);
                return new RangeSourceId(runtimeId);
            }
        }

        /// <summary>The text the rule last parsed.</summary>
        public TextSnapshot Snapshot => snapshot;

        /// <summary>Whether c after <see cref="EscapePrefix"/> is shown literally.</summary>
        public virtual bool IsEscapable(char c) => false;

        /// <summary>Adds the ranges of the markup at index and returns its end; index itself when there is none.</summary>
        public abstract int TryMatch(ReadOnlySpan<char> text, int index, PooledList<ParsedRange> results);

        /// <summary>Adds what is still open at the end of the text.</summary>
        public virtual void Finalize(ReadOnlySpan<char> text, PooledList<ParsedRange> results)
        {
        }

        /// <summary>Forgets the state of the last parse before a new one.</summary>
        public virtual void Reset()
        {
        }

        /// <summary>The content wrapped in this rule's markup with the parameter, for commands that add styling.</summary>
        public virtual string Apply(ReadOnlySpan<char> content, string parameter) => content.ToString();

        internal void BeginParse(TextSnapshot text)
        {
            snapshot = text;
            Reset();
        }

        protected void NotifyChanged()
        {
            Changed?.Invoke();
        }

        /// <summary>A parameter written in the markup, trimmed and interned; false when it is empty.</summary>
        protected static bool TryParameter(ReadOnlySpan<char> text, out string parameter)
        {
            text = text.Trim();
            parameter = text.IsEmpty ? null : SpanIntern.Get(text);
            return parameter != null;
        }

        /// <summary>prefix + key, made again only when the key changed since the last call.</summary>
        protected static string CachedIdentity(string prefix, string key, ref string cachedKey, ref string cachedIdentity)
        {
            if (string.IsNullOrEmpty(key)) return null;
            if (!ReferenceEquals(cachedKey, key))
            {
                cachedKey = key;
                cachedIdentity = prefix + key;
            }
            return cachedIdentity;
        }
    }
}
