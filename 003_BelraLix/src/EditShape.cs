namespace BelraLix
{
    /// <summary>What one edit did, in code points: where it started, how many it removed and how many it inserted.</summary>
    public readonly struct EditShape
    {
        public readonly int start;
        public readonly int removed;
        public readonly int inserted;

        public EditShape(int start, int removed, int inserted)
        {
            this.start = start;
            this.removed = removed;
            this.inserted = inserted;
        }
    }
}
