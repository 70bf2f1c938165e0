namespace BelraLix
{
    /// <summary>
    /// General_Category, numbered like System.Globalization.UnicodeCategory, so Cn is 29: the
    /// value UnicodeDataProvider fills unlisted code points with.
    /// </summary>
    internal enum GeneralCategory : byte
    {
        Lu = 0,
        Ll = 1,
        Lt = 2,
        Lm = 3,
        Lo = 4,
        Mn = 5,
        Mc = 6,
        Me = 7,
        Nd = 8,
        Nl = 9,
        No = 10,
        Zs = 11,
        Zl = 12,
        Zp = 13,
        Cc = 14,
        Cf = 15,
        Cs = 16,
        Co = 17,
        Pc = 18,
        Pd = 19,
        Ps = 20,
        Pe = 21,
        Pi = 22,
        Pf = 23,
        Po = 24,
        Sm = 25,
        Sc = 26,
        Sk = 27,
        So = 28,
        Cn = 29,
    }
}
