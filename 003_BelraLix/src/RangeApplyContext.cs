using System;

namespace BelraLix
{
    /// <summary>The stretch of shown code points a markup range covers, as its modifiers get it.</summary>
    public readonly struct RangeSegment
    {
        public readonly TextRange Range;

        public RangeSegment(TextRange range) => Range = range;
    }

    /// <summary>
    /// What a modifier applies to: the range's segment of shown code points, the parameter its
    /// markup wrote and what the rule keeps for it (<see cref="ParsedRange.payload"/>).
    /// </summary>
    public readonly struct RangeApplyContext
    {
        public readonly RangeSegment Segment;
        public readonly RangeParameters Parameters;
        public readonly object Payload;
        /// <summary>The markup range applied: its place in the source.</summary>
        public readonly RangeIdentity Identity;
        /// <summary>The channel the range's source groups it under; null for plain markup.</summary>
        public readonly RangeChannel Channel;
        /// <summary>The parse this application belongs to; each new parse counts up.</summary>
        public readonly int Revision;

        public RangeApplyContext(TextRange range, string parameter, object payload)
        {
            Segment = new RangeSegment(range);
            Parameters = new RangeParameters(parameter);
            Payload = payload;
        }

        public RangeApplyContext(TextRange range, string parameter, object payload, RangeIdentity identity, int revision)
            : this(range, parameter, payload)
        {
            Identity = identity;
            Revision = revision;
        }

        /// <summary>The parameter's first slot, such as a link's address; null when it is empty.</summary>
        public string PrimaryValue => Parameters.GetReader().TryGetSlot(0, out ReadOnlySpan<char> token) ? token.ToString() : null;

        /// <summary>A copy to apply again later, after the pass that gave it.</summary>
        public RangeApplyMemo Retain() => new RangeApplyMemo(this);
    }

    /// <summary>A <see cref="RangeApplyContext"/> kept beyond its pass.</summary>
    public readonly struct RangeApplyMemo
    {
        private readonly RangeApplyContext context;

        public RangeApplyMemo(in RangeApplyContext context) => this.context = context;

        public RangeApplyContext ToContext() => context;
    }
}
