namespace BelraLix
{
    /// <summary>Progress signals a range reports, each from 0 to 1: how far a long press has gone, loading, dragging, voice.</summary>
    public enum BuiltInScalarSignal : byte
    {
        LongPress,
        Loading,
        Drag,
        Voice,
    }
}
