namespace BelraLix
{
    /// <summary>How the input method marks a clause of the text being composed.</summary>
    public enum CompositionClauseStyle : byte
    {
        Input,
        TargetConverted,
        Converted,
        TargetNotConverted,
    }
}
