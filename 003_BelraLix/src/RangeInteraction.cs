namespace BelraLix
{
    /// <summary>Something a pointer did to an interactive range; a handler marks it handled to keep the modifier's own handling out.</summary>
    public sealed class RangeInteraction
    {
        public RangeInteraction(RangeInteractionKind kind, InteractiveModifierBase modifier, in InteractiveRange range)
        {
            Kind = kind;
            Modifier = modifier;
            Range = range;
        }

        public RangeInteractionKind Kind { get; }
        public InteractiveModifierBase Modifier { get; }
        public InteractiveRange Range { get; }
        public bool Handled { get; set; }
    }
}
