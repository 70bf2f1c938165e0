/*
 * Abstract serializable base for a document provider that loads content as a Rope under a
 * ScanProfile and notifies subscribers of state changes through Changed.
 */
using System;

namespace BelraLix
{
    [Serializable]
    [StateSource]
    [TypeMenuSuffix(new[] { "DocumentSource", "Source" })]
    [StateHierarchy]
    public abstract class DocumentSource : IStateChangeSource
    {
        public abstract bool IsEmpty { get; }

        public abstract IDisposable Load(ScanProfile profile, Action<Rope> onLoaded);

        // The event's backing delegate is excluded from serialization, so subscriptions do not
        // survive a round trip.
        [field: NonSerialized]
        public event StateChangedHandler Changed;

        protected void PublishStateChange(StateMember member)
        {
            var change = new StateChange(member);
            PublishStateChange(this, in change);
        }

        protected void PublishStateChange(IStateChangeSource source, in StateChange change)
        {
            Changed?.Invoke(source, in change);
        }
    }
}
