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

    [Serializable]
    internal sealed class __Value_BelraLix_002ePaintRef : PropertyValue<PaintRef>, IStateOwnershipContainer, IStateMemberReplay, IStateCopyable
    {
        [SerializeField]
        [StateField]
        private global::BelraLix.PaintRef value;
        public override global::BelraLix.PaintRef Value { get => value; set => SetValueState(value); }
        private void SetValueState(global::BelraLix.PaintRef candidate)
        {
            __LS_Set_value(candidate);
        }
        private void __LS_Set_value(global::BelraLix.PaintRef candidate)
        {
            if (ValueEquality<global::BelraLix.PaintRef>.Same(value, candidate))
            {
                value = candidate;
                return;
            }
            global::BelraLix.PaintRef __lsPreviousValue = value;
            value = candidate;
            try
            {
                PublishStateChange(Members.Value);
            }
            catch (Exception exception)
            {
                _ = value;
                value = __lsPreviousValue;
                try
                {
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
        private bool __LS_ReplayStateMemberCore(IStateMemberReplay source, StateMember member)
        {
            if (source is __Value_BelraLix_002ePaintRef __lsSource && member == Members.Value)
            {
                __LS_Set_value(__lsSource.value);
                return true;
            }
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
        object IStateCopyable.CreateStateCopy(StateCopyContext context)
        {
            if (context is null)
            {
                throw new ArgumentNullException(nameof(context));
            }
            __Value_BelraLix_002ePaintRef __lsCopy = __LS_CreateStateCopyCore();
            if (!(__lsCopy is null) && __lsCopy.GetType() == GetType())
            {
                context.Register(this, __lsCopy);
                __lsCopy.__LS_CopyStateCore(this, context);
            }
            else
            {
                __lsCopy = (__Value_BelraLix_002ePaintRef)StateCopy.CopyByReflection(this, context);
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
        private __Value_BelraLix_002ePaintRef __LS_CreateStateCopyCore()
        {
            return new __Value_BelraLix_002ePaintRef();
        }
        private void __LS_CopyStateCore(object source, StateCopyContext context)
        {
            __Value_BelraLix_002ePaintRef __lsSource = (__Value_BelraLix_002ePaintRef)source;
            value = __lsSource.value;
        }
        private void __LS_ReplayStateCore(object source, StateCopyContext context)
        {
            __Value_BelraLix_002ePaintRef __lsSource = (__Value_BelraLix_002ePaintRef)source;
            __LS_Set_value(__lsSource.value);
        }
        private void __LS_FinishStateCopyCore()
        {
            __LS_InitializeOwnedStateCore();
            __LS_BindStateCollectionsCore();
        }
        public __Value_BelraLix_002ePaintRef()
        {
        }
        public static readonly global::BelraLix.PropertyValueAdapter<global::BelraLix.PaintRef> Adapter = global::BelraLix.PropertyValueAdapters.Define<global::BelraLix.PaintRef>(value => new __Value_BelraLix_002ePaintRef { Value = value });

        public static class Members
        {
            public static readonly StateMember Value = StateMember.Create<__Value_BelraLix_002ePaintRef>(1);
        }
    }

    [Serializable]
    internal sealed class __Value_BelraLix_002eItalicStyle : PropertyValue<ItalicStyle>, IStateOwnershipContainer, IStateMemberReplay, IStateCopyable
    {
        [SerializeField]
        [StateField]
        private global::BelraLix.ItalicStyle value;
        public override global::BelraLix.ItalicStyle Value { get => value; set => SetValueState(value); }
        private void SetValueState(global::BelraLix.ItalicStyle candidate)
        {
            __LS_Set_value(candidate);
        }
        private void __LS_Set_value(global::BelraLix.ItalicStyle candidate)
        {
            if (ValueEquality<global::BelraLix.ItalicStyle>.Same(value, candidate))
            {
                value = candidate;
                return;
            }
            global::BelraLix.ItalicStyle __lsPreviousValue = value;
            value = candidate;
            try
            {
                PublishStateChange(Members.Value);
            }
            catch (Exception exception)
            {
                _ = value;
                value = __lsPreviousValue;
                try
                {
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
        private bool __LS_ReplayStateMemberCore(IStateMemberReplay source, StateMember member)
        {
            if (source is __Value_BelraLix_002eItalicStyle __lsSource && member == Members.Value)
            {
                __LS_Set_value(__lsSource.value);
                return true;
            }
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
        object IStateCopyable.CreateStateCopy(StateCopyContext context)
        {
            if (context is null)
            {
                throw new ArgumentNullException(nameof(context));
            }
            __Value_BelraLix_002eItalicStyle __lsCopy = __LS_CreateStateCopyCore();
            if (!(__lsCopy is null) && __lsCopy.GetType() == GetType())
            {
                context.Register(this, __lsCopy);
                __lsCopy.__LS_CopyStateCore(this, context);
            }
            else
            {
                __lsCopy = (__Value_BelraLix_002eItalicStyle)StateCopy.CopyByReflection(this, context);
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
        private __Value_BelraLix_002eItalicStyle __LS_CreateStateCopyCore()
        {
            return new __Value_BelraLix_002eItalicStyle();
        }
        private void __LS_CopyStateCore(object source, StateCopyContext context)
        {
            __Value_BelraLix_002eItalicStyle __lsSource = (__Value_BelraLix_002eItalicStyle)source;
            value = __lsSource.value;
        }
        private void __LS_ReplayStateCore(object source, StateCopyContext context)
        {
            __Value_BelraLix_002eItalicStyle __lsSource = (__Value_BelraLix_002eItalicStyle)source;
            __LS_Set_value(__lsSource.value);
        }
        private void __LS_FinishStateCopyCore()
        {
            __LS_InitializeOwnedStateCore();
            __LS_BindStateCollectionsCore();
        }
        public __Value_BelraLix_002eItalicStyle()
        {
        }
        public static readonly global::BelraLix.PropertyValueAdapter<global::BelraLix.ItalicStyle> Adapter = global::BelraLix.PropertyValueAdapters.Define<global::BelraLix.ItalicStyle>(value => new __Value_BelraLix_002eItalicStyle { Value = value });

        public static class Members
        {
            public static readonly StateMember Value = StateMember.Create<__Value_BelraLix_002eItalicStyle>(1);
        }
    }

    [Serializable]
    internal sealed class __Value_BelraLix_002eNativeKeyboardConfig : PropertyValue<NativeKeyboardConfig>, IStateOwnershipContainer, IStateMemberReplay, IStateLinkGraph, IStateCopyable
    {
        [SerializeReference]
        [TypeSelector(new Type[] { })]
        [StateField]
        [StateLink]
        private global::BelraLix.NativeKeyboardConfig value;
        public override global::BelraLix.NativeKeyboardConfig Value { get => value; set => SetValueState(value); }
        private void SetValueState(global::BelraLix.NativeKeyboardConfig candidate)
        {
            __LS_Set_value(candidate);
        }
        private void __LS_Set_value(global::BelraLix.NativeKeyboardConfig candidate)
        {
            if (ReferenceEquals(value, candidate))
            {
                value = candidate;
                return;
            }
            global::BelraLix.NativeKeyboardConfig __lsPreviousValue = value;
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
            if (sourceRoot is __Value_BelraLix_002eNativeKeyboardConfig __lsSourceExact)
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
                if (sourceRoot is __Value_BelraLix_002eNativeKeyboardConfig __lsSourceExact && ReferenceEquals(__lsSourceExact, source) && (object)__lsSourceExact is IStateMemberReplay)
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
            __Value_BelraLix_002eNativeKeyboardConfig __lsCopy = __LS_CreateStateCopyCore();
            if (!(__lsCopy is null) && __lsCopy.GetType() == GetType())
            {
                context.Register(this, __lsCopy);
                __lsCopy.__LS_CopyStateCore(this, context);
            }
            else
            {
                __lsCopy = (__Value_BelraLix_002eNativeKeyboardConfig)StateCopy.CopyByReflection(this, context);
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
        private __Value_BelraLix_002eNativeKeyboardConfig __LS_CreateStateCopyCore()
        {
            return new __Value_BelraLix_002eNativeKeyboardConfig();
        }
        private void __LS_CopyStateCore(object source, StateCopyContext context)
        {
            __Value_BelraLix_002eNativeKeyboardConfig __lsSource = (__Value_BelraLix_002eNativeKeyboardConfig)source;
            value = context.Copy<global::BelraLix.NativeKeyboardConfig>(__lsSource.value);
        }
        private void __LS_ReplayStateCore(object source, StateCopyContext context)
        {
            __Value_BelraLix_002eNativeKeyboardConfig __lsSource = (__Value_BelraLix_002eNativeKeyboardConfig)source;
            if (!context.TryReplay<global::BelraLix.NativeKeyboardConfig>(value, __lsSource.value))
            {
                __LS_Set_value(context.Copy<global::BelraLix.NativeKeyboardConfig>(__lsSource.value));
            }
        }
        private void __LS_FinishStateCopyCore()
        {
            __LS_InitializeOwnedStateCore();
            __LS_BindStateCollectionsCore();
        }
        public __Value_BelraLix_002eNativeKeyboardConfig()
        {
        }
        public static readonly global::BelraLix.PropertyValueAdapter<global::BelraLix.NativeKeyboardConfig> Adapter = global::BelraLix.PropertyValueAdapters.Define<global::BelraLix.NativeKeyboardConfig>(value => new __Value_BelraLix_002eNativeKeyboardConfig { Value = value });

        public static class Members
        {
            public static readonly StateMember Value = StateMember.Create<__Value_BelraLix_002eNativeKeyboardConfig>(1);
        }
    }
}
