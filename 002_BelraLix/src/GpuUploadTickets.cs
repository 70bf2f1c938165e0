// The C# side of a native texture sub-upload plugin, which is not present: delivery (GpuUploadDelivery, a stand-in
// under stubs/GpuUpload) writes the regions into the texture's device memory in the plugin's place.
using System;
using System.Collections.Generic;

namespace BelraLix
{
    /// <summary>
    /// The submissions of one uploader that are not yet audited: <see cref="GpuUploadDelivery.TryDeliver"/> adds one
    /// ticket per submission and fails with Backpressure once Count reaches the capacity.
    /// </summary>
    public sealed class GpuUploadTickets
    {
        private readonly int capacity;
        private readonly List<GpuUploadTarget> tickets = new List<GpuUploadTarget>();

        public GpuUploadTickets(int capacity)
        {
            if (capacity <= 0)
                throw new ArgumentOutOfRangeException(nameof(capacity), capacity, "A ticket set holds at least one ticket.");
            this.capacity = capacity;
        }

        public int Count => tickets.Count;

        internal bool IsFull => tickets.Count >= capacity;

        internal void Add(GpuUploadTarget target) => tickets.Add(target);

        /// <summary>
        /// Retires the completed tickets, which here is all of them. Fails with TargetStale, content
        /// MayHaveChanged, when a ticket's target went stale before retiring: what it delivered may be gone.
        /// A closed target's tickets retire quietly.
        /// </summary>
        public bool TryAudit(out GpuUploadError error, out GpuUploadContentState content)
        {
            bool stale = false;
            for (int i = 0; i < tickets.Count; i++)
                stale |= tickets[i].State == GpuUploadTargetState.Stale;
            tickets.Clear();
            error = stale ? GpuUploadError.TargetStale : GpuUploadError.None;
            content = stale ? GpuUploadContentState.MayHaveChanged : GpuUploadContentState.Unchanged;
            return !stale;
        }

        /// <summary>Forgets every ticket unaudited.</summary>
        public void Clear() => tickets.Clear();
    }
}
