namespace BelraLix
{
    // A tile just taken from a GPU atlas: its encoded cell and the page holding it.
    public readonly struct TileSlot
    {
        public readonly int EncodedTile;
        public readonly int PageIndex;

        public TileSlot(int encodedTile, int pageIndex)
        {
            EncodedTile = encodedTile;
            PageIndex = pageIndex;
        }
    }
}
