namespace BelraLix
{
    /// <summary>The one-shot event that also fires a rule.</summary>
    public enum RangeRuleEvent : byte
    {
        None,
        Activation,
        ContextRequest,
    }
}
