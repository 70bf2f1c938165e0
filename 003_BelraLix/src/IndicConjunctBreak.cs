namespace BelraLix
{
    /// <summary>
    /// Indic_Conjunct_Break (Unicode 15.1 and later). None is zero, so a zeroed value reads as
    /// None.
    /// </summary>
    internal enum IndicConjunctBreak : byte
    {
        None = 0,
        Linker = 1,
        Consonant = 2,
        Extend = 3,
    }
}
