// Copy of __Value_BelraLix_002ePropertyValue from GeneratedStateMembers.cs, which is not in the build yet: drop this file when that one comes in.
using System;
using System.CodeDom.Compiler;
using UnityEngine;

namespace BelraLix.GeneratedPropertyValues
{
    [Serializable]
    internal sealed class __Value_BelraLix_002ePropertyValue : PropertyValue<PropertyValue>, IStateOwnershipContainer, IStateMemberReplay, IStateLinkGraph, IStateCopyable
    {
        [SerializeReference]
        [TypeSelector(new Type[] { })]
        [StateField]
        [StateLink]
        private global::BelraLix.PropertyValue value;
        public override global::BelraLix.PropertyValue Value { get => value; set => SetValueState(value); }
        private void SetValueState(global::BelraLix.PropertyValue candidate)
        {
            __LS_Set_value(candidate);
        }
        private void __LS_Set_value(global::BelraLix.PropertyValue candidate)
        {
            if (ReferenceEquals(value, candidate))
            {
                value = candidate;
                return;
            }
            global::BelraLix.PropertyValue __lsPreviousValue = value;
            value = candidate;
            try
            {
                __LS_SetStateLink_value(__LS_StateLinksRetained);
                PublishStateChange(Members.Value);
            }
            catch (Exception exception)
            {
                _ = value;
                value = __lsPreviousValue;
                try
                {
                    __LS_SetStateLink_value(__LS_StateLinksRetained);
                    PublishStateChange(Members.Value);
                }
                catch (Exception rollbackException)
                {
                    throw new AggregateException("State transition failed and its rollback also failed.", exception, rollbackException);
                }
                throw;
            }
        }
        private void __LS_InitializeOwnedStateCore()
        {
            global::BelraLix.StateOwnership.Initialize(this);
        }
        private void __LS_VisitOwnedStateCore(global::BelraLix.IStateOwnershipVisitor visitor)
        {
        }
        private void __LS_BindStateCollectionsCore()
        {
        }
        private void __LS_ValidateDeserializedStateCore()
        {
        }
        [NonSerialized] private IStateChangeSource __lsStateLinkSource_value;
        [NonSerialized] private StateChangedHandler __lsStateLinkHandler_value;
        [NonSerialized] private int __lsStateLinkRetainCount;
        [NonSerialized] private bool __lsStateLinkTraversalActive;
        private void __LS_OnStateLink_value(IStateChangeSource source, in StateChange change)
        {
            PublishStateChange(source, change);
        }
        private void __LS_SetStateLink_value(bool retained)
        {
            IStateChangeSource __lsNext = retained ? value as IStateChangeSource : null;
            if (ReferenceEquals(__lsStateLinkSource_value, __lsNext))
            {
                return;
            }
            IStateChangeSource __lsPrevious = __lsStateLinkSource_value;
            if (!(__lsPrevious is null))
            {
                __lsPrevious.Changed -= __lsStateLinkHandler_value;
                if (__lsPrevious is IStateLinkGraph __lsPreviousGraph)
                {
                    __lsPreviousGraph.ReleaseStateLinks();
                }
            }
            __lsStateLinkSource_value = null;
            if (__lsNext is null)
            {
                return;
            }
            if (__lsNext is IStateLinkGraph __lsNextGraph)
            {
                __lsNextGraph.RetainStateLinks();
            }
            __lsStateLinkSource_value = __lsNext;
            if (__lsStateLinkHandler_value is null)
            {
                __lsStateLinkHandler_value = __LS_OnStateLink_value;
            }
            __lsNext.Changed += __lsStateLinkHandler_value;
        }
        private void __LS_SetStateLinksRetainedCore(bool retained)
        {
            __LS_SetStateLink_value(retained);
        }
        private int __LS_FindStateGraphTargetsCore(IStateLinkGraph sourceRoot, IStateChangeSource source, ref IStateMemberReplay target)
        {
            int __lsMatches = 0;
            if (sourceRoot is __Value_BelraLix_002ePropertyValue __lsSourceExact)
            {
                IStateChangeSource __lsSourceValue = __lsSourceExact.value as IStateChangeSource;
                IStateChangeSource __lsTargetValue = value as IStateChangeSource;
                if (__lsSourceValue is IStateLinkGraph __lsSourceGraph && __lsTargetValue is IStateLinkGraph __lsTargetGraph)
                {
                    __lsMatches += __lsTargetGraph.FindStateGraphTargets(__lsSourceGraph, source, ref target);
                }
                else if (ReferenceEquals(__lsSourceValue, source) && __lsSourceValue is IStateMemberReplay)
                {
                    if (__lsTargetValue is IStateMemberReplay __lsTargetReplay)
                    {
                        target = __lsTargetReplay;
                        ++__lsMatches;
                    }
                }
            }
            return __lsMatches;
        }
        private bool __LS_ReplayStateMemberCore(IStateMemberReplay source, StateMember member)
        {
            return false;
        }
        void IStateOwnershipContainer.VisitOwnedState(IStateOwnershipVisitor visitor)
        {
            __LS_VisitOwnedStateCore(visitor);
        }
        bool IStateMemberReplay.ReplayStateMember(IStateMemberReplay source, StateMember member)
        {
            if (source is null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            if (!member.IsValid)
            {
                throw new ArgumentException("A generated member token is required.", nameof(member));
            }
            return __LS_ReplayStateMemberCore(source, member);
        }
        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        private void CaptureStateAfterDeserialize()
        {
            __LS_ValidateDeserializedStateCore();
            __LS_InitializeOwnedStateCore();
            __LS_BindStateCollectionsCore();
        }
        private bool __LS_StateLinksRetained => __lsStateLinkRetainCount != 0;
        void IStateLinkGraph.RetainStateLinks()
        {
            if (__lsStateLinkTraversalActive)
            {
                throw new InvalidOperationException("State link graphs must be acyclic and cannot be traversed reentrantly.");
            }
            __lsStateLinkRetainCount = checked(__lsStateLinkRetainCount + 1);
            if (__lsStateLinkRetainCount != 1)
            {
                return;
            }
            __lsStateLinkTraversalActive = true;
            try
            {
                __LS_SetStateLinksRetainedCore(true);
            }
            catch (Exception __lsException)
            {
                try
                {
                    __LS_SetStateLinksRetainedCore(false);
                }
                catch (Exception __lsRollbackException)
                {
                    throw new AggregateException("State link retention failed and its rollback also failed.", __lsException, __lsRollbackException);
                }
                finally
                {
                    __lsStateLinkRetainCount = 0;
                }
                throw;
            }
            finally
            {
                __lsStateLinkTraversalActive = false;
            }
        }
        void IStateLinkGraph.ReleaseStateLinks()
        {
            if (__lsStateLinkTraversalActive)
            {
                throw new InvalidOperationException("State link graphs must be acyclic and cannot be traversed reentrantly.");
            }
            if (__lsStateLinkRetainCount == 0)
            {
                throw new InvalidOperationException("State links cannot be released without a matching retain.");
            }
            if (__lsStateLinkRetainCount != 1)
            {
                --__lsStateLinkRetainCount;
                return;
            }
            __lsStateLinkTraversalActive = true;
            try
            {
                __LS_SetStateLinksRetainedCore(false);
                __lsStateLinkRetainCount = 0;
            }
            finally
            {
                __lsStateLinkTraversalActive = false;
            }
        }
        int IStateLinkGraph.FindStateGraphTargets(IStateLinkGraph sourceRoot, IStateChangeSource source, ref IStateMemberReplay target)
        {
            if (__lsStateLinkTraversalActive)
            {
                throw new InvalidOperationException("State link graphs must be acyclic and cannot be traversed reentrantly.");
            }
            __lsStateLinkTraversalActive = true;
            try
            {
                int __lsMatches = 0;
                if (sourceRoot is __Value_BelraLix_002ePropertyValue __lsSourceExact && ReferenceEquals(__lsSourceExact, source) && (object)__lsSourceExact is IStateMemberReplay)
                {
                    target = this;
                    __lsMatches = 1;
                }
                return __lsMatches + __LS_FindStateGraphTargetsCore(sourceRoot, source, ref target);
            }
            finally
            {
                __lsStateLinkTraversalActive = false;
            }
        }
        object IStateCopyable.CreateStateCopy(StateCopyContext context)
        {
            if (context is null)
            {
                throw new ArgumentNullException(nameof(context));
            }
            __Value_BelraLix_002ePropertyValue __lsCopy = __LS_CreateStateCopyCore();
            if (!(__lsCopy is null) && __lsCopy.GetType() == GetType())
            {
                context.Register(this, __lsCopy);
                __lsCopy.__LS_CopyStateCore(this, context);
            }
            else
            {
                __lsCopy = (__Value_BelraLix_002ePropertyValue)StateCopy.CopyByReflection(this, context);
            }
            __lsCopy.__LS_FinishStateCopyCore();
            return __lsCopy;
        }
        void IStateCopyable.CopyStateFrom(object source, StateCopyContext context)
        {
            if (source is null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            if (context is null)
            {
                throw new ArgumentNullException(nameof(context));
            }
            if (source.GetType() != GetType())
            {
                throw new ArgumentException("A state replay requires a source of the same runtime type.", nameof(source));
            }
            __LS_ReplayStateCore(source, context);
        }
        private __Value_BelraLix_002ePropertyValue __LS_CreateStateCopyCore()
        {
            return new __Value_BelraLix_002ePropertyValue();
        }
        private void __LS_CopyStateCore(object source, StateCopyContext context)
        {
            __Value_BelraLix_002ePropertyValue __lsSource = (__Value_BelraLix_002ePropertyValue)source;
            value = context.Copy<global::BelraLix.PropertyValue>(__lsSource.value);
        }
        private void __LS_ReplayStateCore(object source, StateCopyContext context)
        {
            __Value_BelraLix_002ePropertyValue __lsSource = (__Value_BelraLix_002ePropertyValue)source;
            if (!context.TryReplay<global::BelraLix.PropertyValue>(value, __lsSource.value))
            {
                __LS_Set_value(context.Copy<global::BelraLix.PropertyValue>(__lsSource.value));
            }
        }
        private void __LS_FinishStateCopyCore()
        {
            __LS_InitializeOwnedStateCore();
            __LS_BindStateCollectionsCore();
        }
        public __Value_BelraLix_002ePropertyValue()
        {
        }
        public static readonly global::BelraLix.PropertyValueAdapter<global::BelraLix.PropertyValue> Adapter = global::BelraLix.PropertyValueAdapters.Define<global::BelraLix.PropertyValue>(value => new __Value_BelraLix_002ePropertyValue { Value = value });

        public static class Members
        {
            public static readonly StateMember Value = StateMember.Create<__Value_BelraLix_002ePropertyValue>(1);
        }
    }
}
