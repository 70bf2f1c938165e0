namespace BelraLix;

public sealed partial class UniTextBuffers
{
    /// <summary>A code point a modifier draws with that the text may not hold (the table rules' '_'), 0 for none.</summary>
    internal uint virtualCodepoint;

    /// <summary>Asks that the code point be drawable in this pass, though the text may not hold it.</summary>
    public void RequestVirtualCodepoint(uint codepoint) => virtualCodepoint = codepoint;

    /// <summary>Mesh units per layout unit for a text drawn at the font size.</summary>
    public float GetGlyphScale(float fontSize) => shapingFontSize > 0f && fontSize > 0f ? fontSize / shapingFontSize : 1f;
}
