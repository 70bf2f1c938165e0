namespace BelraLix
{
    /// <summary>What a semantic modifier said of one range in the last pass.</summary>
    public struct SemanticApplication
    {
        public RangeIdentity identity;
        public RangeSegment segment;
        public RangeChannel channel;
        public object payload;
        public int revision;
        public TextSemanticRole role;
        public string label;
        public string value;
        public string hint;
        public string language;
        public TextSemanticStates states;
        public TextSemanticActions actions;
        public int priority;
        /// <summary>Whether the label is the range's shown text, the modifier giving none.</summary>
        public bool deriveLabel;
    }
}
