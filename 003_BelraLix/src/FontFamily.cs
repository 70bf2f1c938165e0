using System;

namespace BelraLix
{
    /// <summary>
    /// The faces of one family, found by name from markup (&lt;font=name&gt;); a face is picked by
    /// its weight and slant.
    /// </summary>
    [Serializable]
    public sealed class FontFamily
    {
        public string name;
        public UniTextFont[] fonts;
    }
}
