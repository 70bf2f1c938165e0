namespace BelraLix
{
    /// <summary>
    /// PixelGrid waits outside UniText's build for GlyphAtlas; Tests.csproj builds a copy of it here
    /// so that PixelGrid.Detect can be tested. This class only gives PixelGrid.Place, which no test
    /// calls, the two members it names. Remove it with the two links once PixelGrid joins the build.
    /// </summary>
    internal static class GlyphAtlas
    {
        public static int LargestTileSize => 0;

        public static int ClassifyPixelTileSize(int span) => span;
    }
}
