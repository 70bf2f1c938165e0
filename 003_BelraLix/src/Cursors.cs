using System.Collections.Generic;

namespace BelraLix
{
    /// <summary>
    /// The hardware cursor the texts ask for: each owner claims one, the latest claim shows, and when it
    /// is released the one before shows again; with no claim the cursor is the default.
    /// </summary>
    public static class Cursors
    {
        private static readonly List<(object owner, CursorType cursor)> claims = new List<(object, CursorType)>();

        public static CursorType Current => claims.Count > 0 ? claims[claims.Count - 1].cursor : CursorType.Default;

        public static void Claim(object owner, CursorType cursor)
        {
            Remove(owner);
            claims.Add((owner, cursor));
        }

        public static void Release(object owner) => Remove(owner);

        private static void Remove(object owner)
        {
            for (int i = claims.Count - 1; i >= 0; i--)
                if (ReferenceEquals(claims[i].owner, owner)) claims.RemoveAt(i);
        }
    }
}
