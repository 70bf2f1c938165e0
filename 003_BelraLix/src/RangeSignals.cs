namespace BelraLix
{
    /// <summary>The signals selectors read: the interaction flags (bool) and the built-in progress values (float).</summary>
    public static class RangeSignals
    {
        public static readonly RangeSignal Hovered = new RangeSignal(RangeState.Hovered, -1);
        public static readonly RangeSignal Pressed = new RangeSignal(RangeState.Pressed, -1);
        public static readonly RangeSignal Focused = new RangeSignal(RangeState.Focused, -1);
        public static readonly RangeSignal Disabled = new RangeSignal(RangeState.Disabled, -1);

        public static RangeSignal Of(BuiltInScalarSignal signal) => new RangeSignal(RangeState.Normal, (int)signal);
    }
}
