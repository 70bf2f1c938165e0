using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using UnityEngine;
using BelraLix;



namespace BelraLix
{
    [TypeGroup("Layout", sortOrder: 4)]
    [TypeDescription("Scales fonts to a shared x-height / cap-height so mixed fonts look consistent.")]
    [GenerateParameters]
    [Serializable]
    public sealed class FontSizeMatchModifier : BaseModifier, BelraLix.IStateOwnershipContainer, BelraLix.IStateMemberReplay, BelraLix.IStateAccessSource, BelraLix.IPropertySource
    {
        [Parameter]
        [SerializeField, Tooltip("Metric the fonts are matched on: x-height (body text) or cap-height (all-caps, symbols). None disables matching.")]
        [StateProperty(nameof(MarkTextDirty)), Essential]
        private FontNormalizeMetric metric = FontNormalizeMetric.XHeight;

        [Parameter]
        [SerializeField, Tooltip("Aspect every font is scaled to, as metric divided by font size. 0 matches the primary font instead.")]
        [StateProperty(nameof(MarkTextDirty)), Essential]
        private float target;

        protected override void OnApply(in RangeApplyContext context)
        {
            uniText.FontProvider?.SetNormalization(Param.Metric.Resolve(this, context), Param.Target.Resolve(this, context));
        }

        protected override void OnDestroy()
        {
            uniText.FontProvider?.SetNormalization(UniTextSettings.FontNormalizeMetric, UniTextSettings.FontNormalizeTarget);
        }

        BelraLix.StateAccessor[] BelraLix.IStateAccessSource.StateAccessors => StateAccess.All;

        BelraLix.StateAccessor[] BelraLix.IStateAccessSource.MarkedStateAccessors => StateAccess.Marked;

        BelraLix.IPropertyReader[] BelraLix.IPropertySource.PropertyAccessors => PropertyAccess.__LS_Table;

        public static class Members
        {
            public static readonly BelraLix.StateMember Metric = BelraLix.StateMember.Create<FontSizeMatchModifier>(1);
            public static readonly BelraLix.StateMember Target = BelraLix.StateMember.Create<FontSizeMatchModifier>(2);
        }


        public static class StateAccess
        {
            public static readonly BelraLix.StateAccessor<FontSizeMatchModifier, FontNormalizeMetric> Metric;
            public static readonly BelraLix.StateAccessor<FontSizeMatchModifier, System.Single> Target;
            static StateAccess()
            {
                Metric = new BelraLix.StateAccessor<FontSizeMatchModifier, FontNormalizeMetric>(FontSizeMatchModifier.Members.Metric, nameof(metric), static __lsOwner => __lsOwner.metric, static (__lsOwner, __lsValue) => __lsOwner.__LS_Set_metric(__lsValue), static __lsOwner => __lsOwner.MarkTextDirty(FontSizeMatchModifier.Members.Metric), BelraLix.PropertyValueAdapters.Enum<FontNormalizeMetric>(static value => (byte)value, static value => (FontNormalizeMetric)(byte)value));
                Target = new BelraLix.StateAccessor<FontSizeMatchModifier, System.Single>(FontSizeMatchModifier.Members.Target, nameof(target), static __lsOwner => __lsOwner.target, static (__lsOwner, __lsValue) => __lsOwner.__LS_Set_target(__lsValue), static __lsOwner => __lsOwner.MarkTextDirty(FontSizeMatchModifier.Members.Target), BelraLix.PropertyValueAdapters.Get<System.Single>());
                __lsOwnAccess = new BelraLix.StateAccessor[] { Metric, Target };
                All = __lsOwnAccess;
                __lsOwnMarked = new BelraLix.StateAccessor[] { Metric, Target };
                Marked = __lsOwnMarked;
            }
            private static readonly BelraLix.StateAccessor[] __lsOwnAccess;
            public static readonly BelraLix.StateAccessor[] All;
            private static readonly BelraLix.StateAccessor[] __lsOwnMarked;
            public static readonly BelraLix.StateAccessor[] Marked;
        }


        public static class PropertyAccess
        {
            public static readonly BelraLix.PropertyReader<FontSizeMatchModifier, System.Boolean> IsInitialized = new BelraLix.PropertyReader<FontSizeMatchModifier, System.Boolean>(nameof(IsInitialized), static owner => owner.IsInitialized);

            private static readonly BelraLix.IPropertyReader[] __lsOwnProperties = { StateAccess.Metric, StateAccess.Target, IsInitialized };
            public static readonly BelraLix.IPropertyReader[] __LS_Table = __lsOwnProperties;
        }


        void BelraLix.IStateOwnershipContainer.VisitOwnedState(BelraLix.IStateOwnershipVisitor visitor)
        {
            __LS_VisitOwnedStateCore(visitor);
        }

        bool BelraLix.IStateMemberReplay.ReplayStateMember(BelraLix.IStateMemberReplay source, BelraLix.StateMember member)
        {
            if (source is null) throw new System.ArgumentNullException(nameof(source));
            if (!member.IsValid) throw new System.ArgumentException("A generated member token is required.", nameof(member));
            return __LS_ReplayStateMemberCore(source, member);
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        private void CaptureStateAfterDeserialize()
        {
            __LS_ValidateDeserializedStateCore();
            __LS_InitializeOwnedStateCore();
            __LS_BindStateCollectionsCore();
        }

        internal void __LS_CaptureValueSnapshot(ref BelraLix.FontSizeMatchModifier.__LS_ValueSnapshot snapshot)
        {
            snapshot.value = this;
            snapshot.state_metric = metric;
            snapshot.state_target = target;
        }

        internal void __LS_RestoreValueSnapshot(in BelraLix.FontSizeMatchModifier.__LS_ValueSnapshot snapshot)
        {
            metric = snapshot.state_metric;
            target = snapshot.state_target;
        }

        internal static bool __LS_ValueEquals(BelraLix.FontSizeMatchModifier previous, BelraLix.FontSizeMatchModifier current)
        {
            return ReferenceEquals(previous, current);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public struct __LS_ValueSnapshot
        {
            internal BelraLix.FontSizeMatchModifier value;
            internal FontNormalizeMetric state_metric;
            internal System.Single state_target;
            public bool StateEquals(BelraLix.FontSizeMatchModifier current)
            {
                if (current is null) return value is null;
                if (value is null) return false;
                if (!ReferenceEquals(value, current)) return false;
                if (!global::BelraLix.ValueEquality<FontNormalizeMetric>.Same(state_metric, current.metric)) return false;
                if (!state_target.Equals(current.target)) return false;
                return true;
            }

            public bool StateEquals(in BelraLix.FontSizeMatchModifier.__LS_ValueSnapshot current)
            {
                if ((value is null) != (current.value is null)) return false;
                if (value is null) return true;
                if (!ReferenceEquals(value, current.value)) return false;
                if (!global::BelraLix.ValueEquality<FontNormalizeMetric>.Same(state_metric, current.state_metric)) return false;
                if (!state_target.Equals(current.state_target)) return false;
                return true;
            }

            public BelraLix.FontSizeMatchModifier Restore()
            {
                if (value is null) return null;
                value.__LS_RestoreValueSnapshot(this);
                value.__LS_BindStateCollectionsCore();
                return value;
            }

            public void CopyFrom(in BelraLix.FontSizeMatchModifier.__LS_ValueSnapshot source)
            {
                if (source.value is null)
                {
                    this = default;
                    return;
                }
                value = source.value;
                state_metric = source.state_metric;
                state_target = source.state_target;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public readonly struct __LS_ValueSnapshotStrategy : BelraLix.IStateCollectionElementSnapshot<BelraLix.FontSizeMatchModifier, BelraLix.FontSizeMatchModifier.__LS_ValueSnapshot>
        {
            public void Capture(BelraLix.FontSizeMatchModifier value, ref BelraLix.FontSizeMatchModifier.__LS_ValueSnapshot snapshot)
            {
                if (value is null)
                {
                    snapshot = default;
                    return;
                }
                value.__LS_CaptureValueSnapshot(ref snapshot);
            }
            public void CopySnapshot(in BelraLix.FontSizeMatchModifier.__LS_ValueSnapshot source, ref BelraLix.FontSizeMatchModifier.__LS_ValueSnapshot destination)
                => destination.CopyFrom(source);
            public bool StateEquals(BelraLix.FontSizeMatchModifier value, in BelraLix.FontSizeMatchModifier.__LS_ValueSnapshot snapshot)
                => snapshot.StateEquals(value);
            public bool SnapshotEquals(in BelraLix.FontSizeMatchModifier.__LS_ValueSnapshot previous, in BelraLix.FontSizeMatchModifier.__LS_ValueSnapshot current)
                => previous.StateEquals(current);
            public bool SnapshotValuesEqual(in BelraLix.FontSizeMatchModifier.__LS_ValueSnapshot previous, in BelraLix.FontSizeMatchModifier.__LS_ValueSnapshot current)
                => BelraLix.FontSizeMatchModifier.__LS_ValueEquals(previous.value, current.value);
            public BelraLix.FontSizeMatchModifier Restore(in BelraLix.FontSizeMatchModifier.__LS_ValueSnapshot snapshot)
                => snapshot.Restore();
            public BelraLix.FontSizeMatchModifier SnapshotValue(in BelraLix.FontSizeMatchModifier.__LS_ValueSnapshot snapshot)
                => snapshot.value;
            public bool ValuesEqual(BelraLix.FontSizeMatchModifier previous, BelraLix.FontSizeMatchModifier current)
                => BelraLix.FontSizeMatchModifier.__LS_ValueEquals(previous, current);
        }

        protected override BelraLix.BaseModifier __LS_CreateStateCopyCore()
        {
            return new BelraLix.FontSizeMatchModifier();
        }

        protected override void __LS_CopyStateCore(object source, BelraLix.StateCopyContext context)
        {
            base.__LS_CopyStateCore(source, context);
            var __lsSource = (BelraLix.FontSizeMatchModifier)source;
            metric = __lsSource.metric;
            target = __lsSource.target;
        }

        protected override void __LS_ReplayStateCore(object source, BelraLix.StateCopyContext context)
        {
            base.__LS_ReplayStateCore(source, context);
            var __lsSource = (BelraLix.FontSizeMatchModifier)source;
            __LS_Set_metric(__lsSource.metric);
            __LS_Set_target(__lsSource.target);
        }

        protected override void __LS_FinishStateCopyCore()
        {
            base.__LS_FinishStateCopyCore();
            __LS_InitializeOwnedStateCore();
            __LS_BindStateCollectionsCore();
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public FontNormalizeMetric Metric
        {
            get => metric;
            set => __LS_Set_metric(value);
        }

        private void __LS_Set_metric(FontNormalizeMetric candidate)
        {
            if (global::BelraLix.ValueEquality<FontNormalizeMetric>.Same(metric, candidate))
            {
                metric = candidate;
                return;
            }
            var __lsPrevious = metric;
            metric = candidate;
            try
            {
                MarkTextDirty(Members.Metric);
            }
            catch (Exception __lsOriginal)
            {
                _ = metric;
                metric = __lsPrevious;
                try { MarkTextDirty(Members.Metric); } catch (Exception __lsRollback) { throw new AggregateException("State transition failed and its rollback also failed.", __lsOriginal, __lsRollback); }
                throw;
            }
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public float Target
        {
            get => target;
            set => __LS_Set_target(value);
        }

        private void __LS_Set_target(float candidate)
        {
            if (target.Equals(candidate))
            {
                target = candidate;
                return;
            }
            var __lsPrevious = target;
            target = candidate;
            try
            {
                MarkTextDirty(Members.Target);
            }
            catch (Exception __lsOriginal)
            {
                _ = target;
                target = __lsPrevious;
                try { MarkTextDirty(Members.Target); } catch (Exception __lsRollback) { throw new AggregateException("State transition failed and its rollback also failed.", __lsOriginal, __lsRollback); }
                throw;
            }
        }

        private bool __LS_ReplayStateMemberCore(BelraLix.IStateMemberReplay __lsRawSource, BelraLix.StateMember member)
        {
            if (__lsRawSource is FontSizeMatchModifier source)
            {
                if (member == Members.Metric)
                {
                    __LS_Set_metric(source.metric);
                    return true;
                }
                if (member == Members.Target)
                {
                    __LS_Set_target(source.target);
                    return true;
                }
            }
            return false;
        }


        private void __LS_InitializeOwnedStateCore()
        {
            BelraLix.StateOwnership.Initialize(this);
        }

        private void __LS_VisitOwnedStateCore(BelraLix.IStateOwnershipVisitor __lsVisitor)
        {
        }

        private void __LS_BindStateCollectionsCore()
        {
        }

        private void __LS_ValidateDeserializedStateCore()
        {
        }




        [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")]
        protected internal override ParameterDescriptorSet Descriptors => Param.All;

        public static class Param
        {
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] public static readonly ParameterDescriptor<FontSizeMatchModifier, FontNormalizeMetric> Metric = ParameterDescriptor.FromEnum(StateAccess.Metric, 0);
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] public static readonly ParameterDescriptor<FontSizeMatchModifier, float> Target = ParameterDescriptor.From(StateAccess.Target, 1);
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] public static readonly ParameterDescriptorSet All = new(typeof(FontSizeMatchModifier), 2, null, Metric, Target);
        }
    }
}
