/*
 * Enumerations for text rendering: the SDF or MSDF choice, bit-flag sets for dirty state and
 * committed changes, unit kinds, vertical alignment and a policy for gaps in wrapped text.
 */
namespace BelraLix
{
    /// <summary>What to render: SDF or MSDF.</summary>
    public enum UniTextRenderMode : byte
    {
        SDF = 0,

        MSDF = 1,
    }

    /// <summary>Mutation category. Controls which layers are invalidated.</summary>
    [System.Flags]
    public enum UniTextDirty
    {
        None = 0,
        Mesh = 1 << 0,
        Positions = 1 << 1,
        Layout = 1 << 2,
        Text = 1 << 3,
        Font = 1 << 4,
        Direction = 1 << 5,

        /// <summary>
        /// Combines bits 8, 16 and 32 into 56, leaving the Mesh, Positions and Layout bits clear.
        /// </summary>
        FullRebuild = Text | Font | Direction,
        /// <summary>
        /// Sets all six defined bits, value 63.
        /// </summary>
        All = Mesh | Positions | Layout | Text | Font | Direction,
    }

    [System.Flags]
    public enum UniTextCommitChanges : byte
    {
        None            = 0,
        Content         = 1 << 0,
        Layout          = 1 << 1,
        GlyphGeometry   = 1 << 2,
        Appearance      = 1 << 3,
        /// <summary>
        /// Sets all four defined bits, 1 | 2 | 4 | 8 = 15, which fits the byte base type.
        /// </summary>
        All             = Content | Layout | GlyphGeometry | Appearance,
    }

    public enum UnitKind : byte
    {
        Absolute = 0,
        Percent = 1,
        Em = 2,
        Delta = 3,
    }

    public enum VerticalAlignment : byte
    {
        Top = 0,
        Middle = 1,
        Bottom = 2,
    }

    public enum WrappedGapPolicy : byte
    {
        Separate = 0,
        JoinLineFragments = 1,
        BoundingBlock = 2,
    }
}
