namespace BelraLix
{
    /// <summary>
    /// East_Asian_Width. N is zero, the value of code points the data does not list.
    /// </summary>
    internal enum EastAsianWidth : byte
    {
        N = 0,
        A = 1,
        F = 2,
        H = 3,
        Na = 4,
        W = 5,
    }
}
