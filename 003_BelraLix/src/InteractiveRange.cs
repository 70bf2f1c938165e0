namespace BelraLix
{
    /// <summary>A range an interactive modifier made interactive in the last pass: where it is, its value and how it interacts.</summary>
    public readonly struct InteractiveRange
    {
        public readonly RangeIdentity identity;
        public readonly TextRange range;
        /// <summary>The range's primary value, such as a link's address.</summary>
        public readonly string value;
        public readonly RangeChannel channel;
        public readonly InteractiveRangeSettings settings;

        public InteractiveRange(in RangeApplyContext context, string value, RangeChannel channel, in InteractiveRangeSettings settings)
        {
            identity = context.Identity;
            range = context.Segment.Range;
            this.value = value;
            this.channel = channel;
            this.settings = settings;
        }

        public bool Contains(int cluster) => cluster >= range.start && cluster < range.start + range.length;
    }
}
