namespace BelraLix;

/// <summary>The unit a <see cref="LatexLength"/> is measured in.</summary>
internal enum LatexLengthUnit : byte
{
    /// <summary>Scales with the font size.</summary>
    Em = 0,
    /// <summary>Scales with the pixel size.</summary>
    Pixel = 1,
    /// <summary>A fraction of the available width.</summary>
    Width = 2,
}
