namespace BelraLix
{
    /// <summary>The on-screen keyboard layout a field asks for.</summary>
    public enum KeyboardType
    {
        Default,
        NumbersAndPunctuation,
        NumberPad,
        DecimalPad,
        EmailAddress,
    }
}
