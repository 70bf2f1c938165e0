namespace BelraLix
{
    /// <summary>
    /// Joining_Type (ArabicShaping.txt). NonJoining is zero, the value of code points the data
    /// does not list.
    /// </summary>
    internal enum JoiningType : byte
    {
        NonJoining = 0,
        Transparent = 1,
        JoinCausing = 2,
        DualJoining = 3,
        LeftJoining = 4,
        RightJoining = 5,
    }
}
