namespace BelraLix
{
    /// <summary>Why a field lost focus.</summary>
    public enum EditingEndReason
    {
        Unfocused,
        Submitted,
        Cancelled,
    }
}
