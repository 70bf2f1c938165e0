namespace BelraLix
{
    /// <summary>
    /// The system font found for a run of text: descriptor names the font (here the path of its
    /// file) and faceIndex the face within it, for a font collection.
    /// </summary>
    internal struct SystemFontSourceMatch
    {
        public string descriptor;
        public int faceIndex;
    }
}
