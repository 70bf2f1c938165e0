#pragma warning disable 1591

using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using BelraLix;
using UnityEngine;

namespace BelraLix
{
[Serializable]
public abstract class GeometricRevealHandler : EasedRevealHandler, IStateAccessSource, IPropertySource
{
    [Tooltip("Point the effect scales, rotates and shears around, as a fraction of the glyph box: 0,0 bottom-left, 1,1 top-right. Values outside land beside the glyph."), SerializeField, VectorDragField, StateProperty]
    Vector2 pivot = new Vector2(0.5f, 0.5f);

    protected Vector2 PivotPoint(in RevealGlyphInfo info)
    {
        return RevealHandler.ResolvePivot(in info, pivot);
    }

    protected void ApplyScale(in RevealGlyphInfo info, float x, float y)
    {
        RevealHandler.ApplyScale(in info, x, y, pivot);
    }

    protected void ApplyRotation(in RevealGlyphInfo info, float degrees)
    {
        RevealHandler.ApplyRotation(in info, degrees, pivot);
    }

    protected void ApplySkewX(in RevealGlyphInfo info, float shear)
    {
        RevealHandler.ApplySkewX(in info, shear, pivot);
    }

    StateAccessor[] global::BelraLix.IStateAccessSource.StateAccessors => StateAccess.All;
    StateAccessor[] global::BelraLix.IStateAccessSource.MarkedStateAccessors => StateAccess.Marked;
    global::BelraLix.IPropertyReader[] global::BelraLix.IPropertySource.PropertyAccessors => PropertyAccess.__LS_Table;

    protected internal void __LS_CaptureValueSnapshot(ref __LS_ValueSnapshot snapshot)
    {
        snapshot.value = this;
        base.__LS_CaptureValueSnapshot(ref snapshot.baseState);
        snapshot.state_pivot = pivot;
    }

    protected internal void __LS_RestoreValueSnapshot(in __LS_ValueSnapshot snapshot)
    {
        base.__LS_RestoreValueSnapshot(in snapshot.baseState);
        pivot = snapshot.state_pivot;
    }

    internal static bool __LS_ValueEquals(GeometricRevealHandler previous, GeometricRevealHandler current)
    {
        return (object)previous == (object)current;
    }

    [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
    public UnityEngine.Vector2 Pivot
    {
        get => pivot;
        set => __LS_Set_pivot(value);
    }

    private void __LS_Set_pivot(UnityEngine.Vector2 candidate)
    {
        if (ValueEquality<UnityEngine.Vector2>.Same(pivot, candidate))
        {
            pivot = candidate;
            return;
        }

        UnityEngine.Vector2 oldValue = pivot;
        pivot = candidate;
        try
        {
            PublishStateChange(Members.Pivot);
        }
        catch (Exception failure)
        {
            _ = this.pivot;
            pivot = oldValue;
            try
            {
                PublishStateChange(Members.Pivot);
            }
            catch (Exception rollbackFailure)
            {
                throw new AggregateException("State transition failed and its rollback also failed.", failure, rollbackFailure);
            }

            throw;
        }
    }

    protected override void __LS_InitializeOwnedStateCore()
    {
        global::BelraLix.StateOwnership.Initialize((global::BelraLix.IStateOwnershipContainer)this);
    }

    protected override void __LS_VisitOwnedStateCore(global::BelraLix.IStateOwnershipVisitor visitor)
    {
        base.__LS_VisitOwnedStateCore(visitor);
    }

    protected override void __LS_BindStateCollectionsCore()
    {
        base.__LS_BindStateCollectionsCore();
    }

    protected override void __LS_ValidateDeserializedStateCore()
    {
        base.__LS_ValidateDeserializedStateCore();
    }

    protected override bool __LS_ReplayStateMemberCore(global::BelraLix.IStateMemberReplay source, global::BelraLix.StateMember member)
    {
        if (source is GeometricRevealHandler peer__LS && member == Members.Pivot)
        {
            __LS_Set_pivot(peer__LS.pivot);
            return true;
        }

        return base.__LS_ReplayStateMemberCore(source, member);
    }

    protected override void __LS_CopyStateCore(object source, global::BelraLix.StateCopyContext context)
    {
        base.__LS_CopyStateCore(source, context);
        GeometricRevealHandler typed = (GeometricRevealHandler)source;
        pivot = typed.pivot;
    }

    protected override void __LS_ReplayStateCore(object source, global::BelraLix.StateCopyContext context)
    {
        base.__LS_ReplayStateCore(source, context);
        GeometricRevealHandler typed = (GeometricRevealHandler)source;
        __LS_Set_pivot(typed.pivot);
    }

    public static class Members
    {
        public static readonly global::BelraLix.StateMember Pivot = global::BelraLix.StateMember.Create<global::BelraLix.GeometricRevealHandler>((ushort)1);
    }

    public static class StateAccess
    {
        public static readonly global::BelraLix.StateAccessor<global::BelraLix.GeometricRevealHandler, UnityEngine.Vector2> Pivot = new global::BelraLix.StateAccessor<global::BelraLix.GeometricRevealHandler, UnityEngine.Vector2>(Members.Pivot, "pivot", (@__lsOwner) => @__lsOwner.pivot, (@__lsOwner, @__lsValue) => @__lsOwner.__LS_Set_pivot(@__lsValue), (Action<global::BelraLix.GeometricRevealHandler>)null, global::BelraLix.PropertyValueAdapters.Get<UnityEngine.Vector2>());
        private static readonly global::BelraLix.StateAccessor[] __lsOwnAccess = new global::BelraLix.StateAccessor[]
        {
            Pivot
        };
        public static readonly global::BelraLix.StateAccessor[] All = global::BelraLix.StateArray.Concat<global::BelraLix.StateAccessor>(global::BelraLix.EasedRevealHandler.StateAccess.All, __lsOwnAccess);
        private static readonly global::BelraLix.StateAccessor[] __lsOwnMarked = global::BelraLix.StateAccessors.None;
        public static readonly global::BelraLix.StateAccessor[] Marked = global::BelraLix.StateArray.Concat<global::BelraLix.StateAccessor>(global::BelraLix.EasedRevealHandler.StateAccess.Marked, __lsOwnMarked);
    }

    public static class PropertyAccess
    {
        private static readonly global::BelraLix.IPropertyReader[] __lsOwnProperties = new global::BelraLix.IPropertyReader[]
        {
            global::BelraLix.GeometricRevealHandler.StateAccess.Pivot
        };
        public static readonly global::BelraLix.IPropertyReader[] __LS_Table = global::BelraLix.StateArray.Concat<global::BelraLix.IPropertyReader>(global::BelraLix.EasedRevealHandler.PropertyAccess.__LS_Table, __lsOwnProperties);
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public struct __LS_ValueSnapshot
    {
        internal GeometricRevealHandler value;
        internal EasedRevealHandler.__LS_ValueSnapshot baseState;
        internal UnityEngine.Vector2 state_pivot;

        public bool StateEquals(global::BelraLix.GeometricRevealHandler current)
        {
            if (ReferenceEquals(current, null)) return ReferenceEquals(value, null);
            if (ReferenceEquals(value, null)) return false;
            if ((object)value != (object)current) return false;
            if (!baseState.StateEquals((EasedRevealHandler)current)) return false;
            if (!ValueEquality<UnityEngine.Vector2>.Same(state_pivot, current.pivot)) return false;
            return true;
        }

        public bool StateEquals(in global::BelraLix.GeometricRevealHandler.__LS_ValueSnapshot current)
        {
            if (ReferenceEquals(value, null) != ReferenceEquals(current.value, null)) return false;
            if (ReferenceEquals(value, null)) return true;
            if ((object)value != (object)current.value) return false;
            if (!baseState.StateEquals(in current.baseState)) return false;
            if (!ValueEquality<UnityEngine.Vector2>.Same(state_pivot, current.state_pivot)) return false;
            return true;
        }

        public global::BelraLix.GeometricRevealHandler Restore()
        {
            if (ReferenceEquals(value, null)) return null;
            value.__LS_RestoreValueSnapshot(in this);
            value.__LS_BindStateCollectionsCore();
            return value;
        }

        public void CopyFrom(in global::BelraLix.GeometricRevealHandler.__LS_ValueSnapshot source)
        {
            if (ReferenceEquals(source.value, null))
            {
                this = default;
                return;
            }

            value = source.value;
            baseState.CopyFrom(in source.baseState);
            state_pivot = source.state_pivot;
        }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public readonly struct __LS_ValueSnapshotStrategy : IStateCollectionElementSnapshot<global::BelraLix.GeometricRevealHandler, global::BelraLix.GeometricRevealHandler.__LS_ValueSnapshot>
    {
        public void Capture(global::BelraLix.GeometricRevealHandler value, ref global::BelraLix.GeometricRevealHandler.__LS_ValueSnapshot snapshot)
        {
            if (ReferenceEquals(value, null))
            {
                snapshot = default;
                return;
            }
            value.__LS_CaptureValueSnapshot(ref snapshot);
        }

        public void CopySnapshot(in global::BelraLix.GeometricRevealHandler.__LS_ValueSnapshot source, ref global::BelraLix.GeometricRevealHandler.__LS_ValueSnapshot destination)
        {
            destination.CopyFrom(in source);
        }

        public bool StateEquals(global::BelraLix.GeometricRevealHandler value, in global::BelraLix.GeometricRevealHandler.__LS_ValueSnapshot snapshot)
        {
            __LS_ValueSnapshot capturedState = snapshot;
            return capturedState.StateEquals(value);
        }

        public bool SnapshotEquals(in global::BelraLix.GeometricRevealHandler.__LS_ValueSnapshot previous, in global::BelraLix.GeometricRevealHandler.__LS_ValueSnapshot current)
        {
            __LS_ValueSnapshot capturedState = previous;
            return capturedState.StateEquals(in current);
        }

        public bool SnapshotValuesEqual(in global::BelraLix.GeometricRevealHandler.__LS_ValueSnapshot previous, in global::BelraLix.GeometricRevealHandler.__LS_ValueSnapshot current)
        {
            return GeometricRevealHandler.__LS_ValueEquals(previous.value, current.value);
        }

        public global::BelraLix.GeometricRevealHandler Restore(in global::BelraLix.GeometricRevealHandler.__LS_ValueSnapshot snapshot)
        {
            __LS_ValueSnapshot capturedState = snapshot;
            return capturedState.Restore();
        }

        public global::BelraLix.GeometricRevealHandler SnapshotValue(in global::BelraLix.GeometricRevealHandler.__LS_ValueSnapshot snapshot)
        {
            return snapshot.value;
        }

        public bool ValuesEqual(global::BelraLix.GeometricRevealHandler previous, global::BelraLix.GeometricRevealHandler current)
        {
            return GeometricRevealHandler.__LS_ValueEquals(previous, current);
        }

        void IStateCollectionElementSnapshot<global::BelraLix.GeometricRevealHandler, global::BelraLix.GeometricRevealHandler.__LS_ValueSnapshot>.CopySnapshot(in global::BelraLix.GeometricRevealHandler.__LS_ValueSnapshot source, ref global::BelraLix.GeometricRevealHandler.__LS_ValueSnapshot destination)
        {
            CopySnapshot(in source, ref destination);
        }

        bool IStateCollectionElementSnapshot<global::BelraLix.GeometricRevealHandler, global::BelraLix.GeometricRevealHandler.__LS_ValueSnapshot>.StateEquals(global::BelraLix.GeometricRevealHandler value, in global::BelraLix.GeometricRevealHandler.__LS_ValueSnapshot snapshot)
        {
            return StateEquals(value, in snapshot);
        }

        bool IStateCollectionElementSnapshot<global::BelraLix.GeometricRevealHandler, global::BelraLix.GeometricRevealHandler.__LS_ValueSnapshot>.SnapshotEquals(in global::BelraLix.GeometricRevealHandler.__LS_ValueSnapshot previous, in global::BelraLix.GeometricRevealHandler.__LS_ValueSnapshot current)
        {
            return SnapshotEquals(in previous, in current);
        }

        bool IStateCollectionElementSnapshot<global::BelraLix.GeometricRevealHandler, global::BelraLix.GeometricRevealHandler.__LS_ValueSnapshot>.SnapshotValuesEqual(in global::BelraLix.GeometricRevealHandler.__LS_ValueSnapshot previous, in global::BelraLix.GeometricRevealHandler.__LS_ValueSnapshot current)
        {
            return SnapshotValuesEqual(in previous, in current);
        }

        global::BelraLix.GeometricRevealHandler IStateCollectionElementSnapshot<global::BelraLix.GeometricRevealHandler, global::BelraLix.GeometricRevealHandler.__LS_ValueSnapshot>.Restore(in global::BelraLix.GeometricRevealHandler.__LS_ValueSnapshot snapshot)
        {
            return Restore(in snapshot);
        }

        global::BelraLix.GeometricRevealHandler IStateCollectionElementSnapshot<global::BelraLix.GeometricRevealHandler, global::BelraLix.GeometricRevealHandler.__LS_ValueSnapshot>.SnapshotValue(in global::BelraLix.GeometricRevealHandler.__LS_ValueSnapshot snapshot)
        {
            return SnapshotValue(in snapshot);
        }
    }
}
}
