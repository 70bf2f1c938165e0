#pragma warning disable CS8019

using System;
using System.CodeDom.Compiler;
using BelraLix;
using UnityEngine;

namespace BelraLix.GeneratedPropertyValues
{
    [System.Serializable]
    internal sealed class __Value_BelraLix_002eColorFilter
        : global::BelraLix.PropertyValue<global::BelraLix.ColorFilter>,
          global::BelraLix.IStateOwnershipContainer,
          global::BelraLix.IStateMemberReplay,
          global::BelraLix.IStateLinkGraph,
          global::BelraLix.IStateCopyable
    {
        [UnityEngine.SerializeReference]
        [global::BelraLix.TypeSelector]
        [global::BelraLix.StateField]
        [global::BelraLix.StateLink]
        private global::BelraLix.ColorFilter value;

        [System.NonSerialized]
        private global::BelraLix.IStateChangeSource __lsStateLinkSource_value;

        [System.NonSerialized]
        private global::BelraLix.StateChangedHandler __lsStateLinkHandler_value;

        [System.NonSerialized]
        private int __lsStateLinkRetainCount;

        [System.NonSerialized]
        private bool __lsStateLinkTraversalActive;

        public override global::BelraLix.ColorFilter Value
        {
            get => value;
            set => SetValueState(value);
        }

        private void SetValueState(
            global::BelraLix.ColorFilter candidate)
            => __LS_Set_value(candidate);

        private void __LS_Set_value(
            global::BelraLix.ColorFilter candidate)
        {
            if (ReferenceEquals(value, candidate)) {
                value = candidate;
                return;
            }

            var previous = value;
            value = candidate;
            try {
                __LS_SetStateLink_value(__LS_StateLinksRetained);
                PublishStateChange(__Value_BelraLix_002eColorFilter.Members.Value);
            }
            catch (Exception failure) {
                _ = value;
                value = previous;
                try {
                    __LS_SetStateLink_value(__LS_StateLinksRetained);
                    PublishStateChange(__Value_BelraLix_002eColorFilter.Members.Value);
                }
                catch (Exception rollbackFailure) {
                    throw new AggregateException(
                        "State transition failed and its rollback also failed.",
                        failure,
                        rollbackFailure);
                }

                throw;
            }
        }

        private void __LS_InitializeOwnedStateCore()
        {
            global::BelraLix.StateOwnership.Initialize(this);
        }

        private void __LS_VisitOwnedStateCore(
            global::BelraLix.IStateOwnershipVisitor visitor)
        {
        }

        private void __LS_BindStateCollectionsCore()
        {
        }

        private void __LS_ValidateDeserializedStateCore()
        {
        }

        private void __LS_OnStateLink_value(
            global::BelraLix.IStateChangeSource source,
            in global::BelraLix.StateChange change)
        {
            PublishStateChange(source, in change);
        }

        private void __LS_SetStateLink_value(bool retained)
        {
            var observed = retained
                ? value as global::BelraLix.IStateChangeSource
                : null;
            if (ReferenceEquals(__lsStateLinkSource_value, observed)) {
                return;
            }

            var previous = __lsStateLinkSource_value;
            if (previous is not null) {
                previous.Changed -= __lsStateLinkHandler_value;
                if (previous is global::BelraLix.IStateLinkGraph previousGraph) {
                    previousGraph.ReleaseStateLinks();
                }
            }
            __lsStateLinkSource_value = null;
            if (observed is null) {
                return;
            }

            if (observed is global::BelraLix.IStateLinkGraph observedGraph) {
                observedGraph.RetainStateLinks();
            }
            __lsStateLinkSource_value = observed;
            __lsStateLinkHandler_value ??=
                __LS_OnStateLink_value;
            observed.Changed += __lsStateLinkHandler_value;
        }

        private void __LS_SetStateLinksRetainedCore(bool retained)
        {
            __LS_SetStateLink_value(retained);
        }

        private int __LS_FindStateGraphTargetsCore(
            global::BelraLix.IStateLinkGraph sourceRoot,
            global::BelraLix.IStateChangeSource source,
            ref global::BelraLix.IStateMemberReplay target)
        {
            var count = 0;
            if (sourceRoot is __Value_BelraLix_002eColorFilter correspondingRoot) {
                var correspondingValue =
                    correspondingRoot.value as global::BelraLix.IStateChangeSource;
                var currentValue = value as global::BelraLix.IStateChangeSource;
                if (correspondingValue is global::BelraLix.IStateLinkGraph correspondingChild
                    && currentValue is global::BelraLix.IStateLinkGraph currentChild) {
                    count += currentChild.FindStateGraphTargets(
                        correspondingChild,
                        source,
                        ref target);
                }
                else if (ReferenceEquals(correspondingValue, source)
                    && correspondingValue is global::BelraLix.IStateMemberReplay) {
                    var currentValueReplay =
                        currentValue as global::BelraLix.IStateMemberReplay;
                    if (currentValueReplay is not null) {
                        target = currentValueReplay;
                        count++;
                    }
                }
            }

            return count;
        }

        private bool __LS_ReplayStateMemberCore(
            global::BelraLix.IStateMemberReplay source,
            StateMember member)
        {
            return false;
        }

        void global::BelraLix.IStateOwnershipContainer.VisitOwnedState(
            global::BelraLix.IStateOwnershipVisitor visitor)
        {
            __LS_VisitOwnedStateCore(visitor);
        }

        bool global::BelraLix.IStateMemberReplay.ReplayStateMember(
            global::BelraLix.IStateMemberReplay source,
            StateMember member)
        {
            if (source is null) {
                throw new System.ArgumentNullException(nameof(source));
            }
            if (!member.IsValid) {
                throw new System.ArgumentException(
                    "A generated member token is required.",
                    nameof(member));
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

        private bool __LS_StateLinksRetained =>
            __lsStateLinkRetainCount != 0;

        void global::BelraLix.IStateLinkGraph.RetainStateLinks()
        {
            if (__lsStateLinkTraversalActive) {
                throw new System.InvalidOperationException(
                    "State link graphs must be acyclic and cannot be traversed reentrantly.");
            }

            __lsStateLinkRetainCount = checked(__lsStateLinkRetainCount + 1);
            if (__lsStateLinkRetainCount != 1) {
                return;
            }

            __lsStateLinkTraversalActive = true;
            try {
                __LS_SetStateLinksRetainedCore(true);
            }
            catch (Exception linkFailure) {
                try {
                    __LS_SetStateLinksRetainedCore(false);
                }
                catch (Exception rollbackFailure) {
                    throw new AggregateException(
                        "State link retention failed and its rollback also failed.",
                        linkFailure,
                        rollbackFailure);
                }
                finally {
                    __lsStateLinkRetainCount = 0;
                }
                throw;
            }
            finally {
                __lsStateLinkTraversalActive = false;
            }
        }

        void global::BelraLix.IStateLinkGraph.ReleaseStateLinks()
        {
            if (__lsStateLinkTraversalActive) {
                throw new System.InvalidOperationException(
                    "State link graphs must be acyclic and cannot be traversed reentrantly.");
            }

            if (__lsStateLinkRetainCount == 0) {
                throw new System.InvalidOperationException(
                    "State links cannot be released without a matching retain.");
            }

            if (__lsStateLinkRetainCount != 1) {
                __lsStateLinkRetainCount--;
                return;
            }

            __lsStateLinkTraversalActive = true;
            try {
                __LS_SetStateLinksRetainedCore(false);
                __lsStateLinkRetainCount = 0;
            }
            finally {
                __lsStateLinkTraversalActive = false;
            }
        }

        int global::BelraLix.IStateLinkGraph.FindStateGraphTargets(
            global::BelraLix.IStateLinkGraph sourceRoot,
            global::BelraLix.IStateChangeSource source,
            ref global::BelraLix.IStateMemberReplay target)
        {
            if (__lsStateLinkTraversalActive) {
                throw new System.InvalidOperationException(
                    "State link graphs must be acyclic and cannot be traversed reentrantly.");
            }

            __lsStateLinkTraversalActive = true;
            try {
                var result = 0;
                if (sourceRoot is __Value_BelraLix_002eColorFilter selfRoot
                    && ReferenceEquals(selfRoot, source)
                    && selfRoot is global::BelraLix.IStateMemberReplay selfSource) {
                    target = this;
                    result = 1;
                }
                return result
                    + __LS_FindStateGraphTargetsCore(
                        sourceRoot,
                        source,
                        ref target);
            }
            finally {
                __lsStateLinkTraversalActive = false;
            }
        }

        object global::BelraLix.IStateCopyable.CreateStateCopy(
            global::BelraLix.StateCopyContext context)
        {
            if (context is null) {
                throw new System.ArgumentNullException(nameof(context));
            }

            var copy =
                __LS_CreateStateCopyCore();
            if (copy is not null && copy.GetType() == GetType()) {
                context.Register(this, copy);
                copy.__LS_CopyStateCore(this, context);
            }
            else {
                copy =
                    (__Value_BelraLix_002eColorFilter)global::BelraLix.StateCopy.CopyByReflection(this, context);
            }
            copy.__LS_FinishStateCopyCore();
            return copy;
        }

        void global::BelraLix.IStateCopyable.CopyStateFrom(
            object source,
            global::BelraLix.StateCopyContext context)
        {
            if (source is null) {
                throw new System.ArgumentNullException(nameof(source));
            }

            if (context is null) {
                throw new System.ArgumentNullException(nameof(context));
            }

            if (source.GetType() != GetType()) {
                throw new System.ArgumentException(
                    "A state replay requires a source of the same runtime type.",
                    nameof(source));
            }
            __LS_ReplayStateCore(source, context);
        }

        private __Value_BelraLix_002eColorFilter __LS_CreateStateCopyCore()
            => new __Value_BelraLix_002eColorFilter();

        private void __LS_CopyStateCore(object source, global::BelraLix.StateCopyContext context)
        {
            var typedSource = (__Value_BelraLix_002eColorFilter)source;
            value = context.Copy(typedSource.value);
        }

        private void __LS_ReplayStateCore(object source, global::BelraLix.StateCopyContext context)
        {
            var typedSource = (__Value_BelraLix_002eColorFilter)source;
            if (!context.TryReplay(value, typedSource.value)) {
                __LS_Set_value(context.Copy(typedSource.value));
            }
        }

        private void __LS_FinishStateCopyCore()
        {
            __LS_InitializeOwnedStateCore();
            __LS_BindStateCollectionsCore();
        }

        public static readonly global::BelraLix.PropertyValueAdapter<global::BelraLix.ColorFilter> Adapter =
            global::BelraLix.PropertyValueAdapters.Define<global::BelraLix.ColorFilter>(
                value => new __Value_BelraLix_002eColorFilter { Value = value });

        public static class Members
        {
            public static readonly global::BelraLix.StateMember Value =
                global::BelraLix.StateMember.Create<
                    __Value_BelraLix_002eColorFilter>(1);
        }
    }
}

namespace BelraLix.GeneratedPropertyValues
{
    [System.Serializable]
    internal sealed class __Value_BelraLix_002eBaseModifier
        : global::BelraLix.PropertyValue<global::BelraLix.BaseModifier>,
          global::BelraLix.IStateOwnershipContainer,
          global::BelraLix.IStateMemberReplay,
          global::BelraLix.IStateLinkGraph,
          global::BelraLix.IStateCopyable
    {
        [UnityEngine.SerializeReference]
        [global::BelraLix.TypeSelector]
        [global::BelraLix.StateField]
        [global::BelraLix.StateLink]
        private global::BelraLix.BaseModifier value;

        [System.NonSerialized]
        private global::BelraLix.IStateChangeSource __lsStateLinkSource_value;

        [System.NonSerialized]
        private global::BelraLix.StateChangedHandler __lsStateLinkHandler_value;

        [System.NonSerialized]
        private int __lsStateLinkRetainCount;

        [System.NonSerialized]
        private bool __lsStateLinkTraversalActive;

        public override global::BelraLix.BaseModifier Value
        {
            get => value;
            set => SetValueState(value);
        }

        private void SetValueState(
            global::BelraLix.BaseModifier candidate)
            => __LS_Set_value(candidate);

        private void __LS_Set_value(
            global::BelraLix.BaseModifier candidate)
        {
            if (ReferenceEquals(value, candidate)) {
                value = candidate;
                return;
            }

            var previous = value;
            value = candidate;
            try {
                __LS_SetStateLink_value(__LS_StateLinksRetained);
                PublishStateChange(__Value_BelraLix_002eBaseModifier.Members.Value);
            }
            catch (Exception failure) {
                _ = value;
                value = previous;
                try {
                    __LS_SetStateLink_value(__LS_StateLinksRetained);
                    PublishStateChange(__Value_BelraLix_002eBaseModifier.Members.Value);
                }
                catch (Exception rollbackFailure) {
                    throw new AggregateException(
                        "State transition failed and its rollback also failed.",
                        failure,
                        rollbackFailure);
                }

                throw;
            }
        }

        private void __LS_InitializeOwnedStateCore()
        {
            global::BelraLix.StateOwnership.Initialize(this);
        }

        private void __LS_VisitOwnedStateCore(
            global::BelraLix.IStateOwnershipVisitor visitor)
        {
        }

        private void __LS_BindStateCollectionsCore()
        {
        }

        private void __LS_ValidateDeserializedStateCore()
        {
        }

        private void __LS_OnStateLink_value(
            global::BelraLix.IStateChangeSource source,
            in global::BelraLix.StateChange change)
        {
            PublishStateChange(source, in change);
        }

        private void __LS_SetStateLink_value(bool retained)
        {
            var observed = retained
                ? value as global::BelraLix.IStateChangeSource
                : null;
            if (ReferenceEquals(__lsStateLinkSource_value, observed)) {
                return;
            }

            var previous = __lsStateLinkSource_value;
            if (previous is not null) {
                previous.Changed -= __lsStateLinkHandler_value;
                if (previous is global::BelraLix.IStateLinkGraph previousGraph) {
                    previousGraph.ReleaseStateLinks();
                }
            }
            __lsStateLinkSource_value = null;
            if (observed is null) {
                return;
            }

            if (observed is global::BelraLix.IStateLinkGraph observedGraph) {
                observedGraph.RetainStateLinks();
            }
            __lsStateLinkSource_value = observed;
            __lsStateLinkHandler_value ??=
                __LS_OnStateLink_value;
            observed.Changed += __lsStateLinkHandler_value;
        }

        private void __LS_SetStateLinksRetainedCore(bool retained)
        {
            __LS_SetStateLink_value(retained);
        }

        private int __LS_FindStateGraphTargetsCore(
            global::BelraLix.IStateLinkGraph sourceRoot,
            global::BelraLix.IStateChangeSource source,
            ref global::BelraLix.IStateMemberReplay target)
        {
            var count = 0;
            if (sourceRoot is __Value_BelraLix_002eBaseModifier correspondingRoot) {
                var correspondingValue =
                    correspondingRoot.value as global::BelraLix.IStateChangeSource;
                var currentValue = value as global::BelraLix.IStateChangeSource;
                if (correspondingValue is global::BelraLix.IStateLinkGraph correspondingChild
                    && currentValue is global::BelraLix.IStateLinkGraph currentChild) {
                    count += currentChild.FindStateGraphTargets(
                        correspondingChild,
                        source,
                        ref target);
                }
                else if (ReferenceEquals(correspondingValue, source)
                    && correspondingValue is global::BelraLix.IStateMemberReplay) {
                    var currentValueReplay =
                        currentValue as global::BelraLix.IStateMemberReplay;
                    if (currentValueReplay is not null) {
                        target = currentValueReplay;
                        count++;
                    }
                }
            }

            return count;
        }

        private bool __LS_ReplayStateMemberCore(
            global::BelraLix.IStateMemberReplay source,
            StateMember member)
        {
            return false;
        }

        void global::BelraLix.IStateOwnershipContainer.VisitOwnedState(
            global::BelraLix.IStateOwnershipVisitor visitor)
        {
            __LS_VisitOwnedStateCore(visitor);
        }

        bool global::BelraLix.IStateMemberReplay.ReplayStateMember(
            global::BelraLix.IStateMemberReplay source,
            StateMember member)
        {
            if (source is null) {
                throw new System.ArgumentNullException(nameof(source));
            }
            if (!member.IsValid) {
                throw new System.ArgumentException(
                    "A generated member token is required.",
                    nameof(member));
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

        private bool __LS_StateLinksRetained =>
            __lsStateLinkRetainCount != 0;

        void global::BelraLix.IStateLinkGraph.RetainStateLinks()
        {
            if (__lsStateLinkTraversalActive) {
                throw new System.InvalidOperationException(
                    "State link graphs must be acyclic and cannot be traversed reentrantly.");
            }

            __lsStateLinkRetainCount = checked(__lsStateLinkRetainCount + 1);
            if (__lsStateLinkRetainCount != 1) {
                return;
            }

            __lsStateLinkTraversalActive = true;
            try {
                __LS_SetStateLinksRetainedCore(true);
            }
            catch (Exception linkFailure) {
                try {
                    __LS_SetStateLinksRetainedCore(false);
                }
                catch (Exception rollbackFailure) {
                    throw new AggregateException(
                        "State link retention failed and its rollback also failed.",
                        linkFailure,
                        rollbackFailure);
                }
                finally {
                    __lsStateLinkRetainCount = 0;
                }
                throw;
            }
            finally {
                __lsStateLinkTraversalActive = false;
            }
        }

        void global::BelraLix.IStateLinkGraph.ReleaseStateLinks()
        {
            if (__lsStateLinkTraversalActive) {
                throw new System.InvalidOperationException(
                    "State link graphs must be acyclic and cannot be traversed reentrantly.");
            }

            if (__lsStateLinkRetainCount == 0) {
                throw new System.InvalidOperationException(
                    "State links cannot be released without a matching retain.");
            }

            if (__lsStateLinkRetainCount != 1) {
                __lsStateLinkRetainCount--;
                return;
            }

            __lsStateLinkTraversalActive = true;
            try {
                __LS_SetStateLinksRetainedCore(false);
                __lsStateLinkRetainCount = 0;
            }
            finally {
                __lsStateLinkTraversalActive = false;
            }
        }

        int global::BelraLix.IStateLinkGraph.FindStateGraphTargets(
            global::BelraLix.IStateLinkGraph sourceRoot,
            global::BelraLix.IStateChangeSource source,
            ref global::BelraLix.IStateMemberReplay target)
        {
            if (__lsStateLinkTraversalActive) {
                throw new System.InvalidOperationException(
                    "State link graphs must be acyclic and cannot be traversed reentrantly.");
            }

            __lsStateLinkTraversalActive = true;
            try {
                var result = 0;
                if (sourceRoot is __Value_BelraLix_002eBaseModifier selfRoot
                    && ReferenceEquals(selfRoot, source)
                    && selfRoot is global::BelraLix.IStateMemberReplay selfSource) {
                    target = this;
                    result = 1;
                }
                return result
                    + __LS_FindStateGraphTargetsCore(
                        sourceRoot,
                        source,
                        ref target);
            }
            finally {
                __lsStateLinkTraversalActive = false;
            }
        }

        object global::BelraLix.IStateCopyable.CreateStateCopy(
            global::BelraLix.StateCopyContext context)
        {
            if (context is null) {
                throw new System.ArgumentNullException(nameof(context));
            }

            var copy =
                __LS_CreateStateCopyCore();
            if (copy is not null && copy.GetType() == GetType()) {
                context.Register(this, copy);
                copy.__LS_CopyStateCore(this, context);
            }
            else {
                copy =
                    (__Value_BelraLix_002eBaseModifier)global::BelraLix.StateCopy.CopyByReflection(this, context);
            }
            copy.__LS_FinishStateCopyCore();
            return copy;
        }

        void global::BelraLix.IStateCopyable.CopyStateFrom(
            object source,
            global::BelraLix.StateCopyContext context)
        {
            if (source is null) {
                throw new System.ArgumentNullException(nameof(source));
            }

            if (context is null) {
                throw new System.ArgumentNullException(nameof(context));
            }

            if (source.GetType() != GetType()) {
                throw new System.ArgumentException(
                    "A state replay requires a source of the same runtime type.",
                    nameof(source));
            }
            __LS_ReplayStateCore(source, context);
        }

        private __Value_BelraLix_002eBaseModifier __LS_CreateStateCopyCore()
            => new __Value_BelraLix_002eBaseModifier();

        private void __LS_CopyStateCore(object source, global::BelraLix.StateCopyContext context)
        {
            var typedSource = (__Value_BelraLix_002eBaseModifier)source;
            value = context.Copy(typedSource.value);
        }

        private void __LS_ReplayStateCore(object source, global::BelraLix.StateCopyContext context)
        {
            var typedSource = (__Value_BelraLix_002eBaseModifier)source;
            if (!context.TryReplay(value, typedSource.value)) {
                __LS_Set_value(context.Copy(typedSource.value));
            }
        }

        private void __LS_FinishStateCopyCore()
        {
            __LS_InitializeOwnedStateCore();
            __LS_BindStateCollectionsCore();
        }

        public static readonly global::BelraLix.PropertyValueAdapter<global::BelraLix.BaseModifier> Adapter =
            global::BelraLix.PropertyValueAdapters.Define<global::BelraLix.BaseModifier>(
                value => new __Value_BelraLix_002eBaseModifier { Value = value });

        public static class Members
        {
            public static readonly global::BelraLix.StateMember Value =
                global::BelraLix.StateMember.Create<
                    __Value_BelraLix_002eBaseModifier>(1);
        }
    }
}

namespace BelraLix.GeneratedPropertyValues
{
    [System.Serializable]
    internal sealed class __Value_BelraLix_002eDocumentSource
        : global::BelraLix.PropertyValue<global::BelraLix.DocumentSource>,
          global::BelraLix.IStateOwnershipContainer,
          global::BelraLix.IStateMemberReplay,
          global::BelraLix.IStateLinkGraph,
          global::BelraLix.IStateCopyable
    {
        [UnityEngine.SerializeReference]
        [global::BelraLix.TypeSelector]
        [global::BelraLix.StateField]
        [global::BelraLix.StateLink]
        private global::BelraLix.DocumentSource value;

        [System.NonSerialized]
        private global::BelraLix.IStateChangeSource __lsStateLinkSource_value;

        [System.NonSerialized]
        private global::BelraLix.StateChangedHandler __lsStateLinkHandler_value;

        [System.NonSerialized]
        private int __lsStateLinkRetainCount;

        [System.NonSerialized]
        private bool __lsStateLinkTraversalActive;

        public override global::BelraLix.DocumentSource Value
        {
            get => value;
            set => SetValueState(value);
        }

        private void SetValueState(
            global::BelraLix.DocumentSource candidate)
            => __LS_Set_value(candidate);

        private void __LS_Set_value(
            global::BelraLix.DocumentSource candidate)
        {
            if (ReferenceEquals(value, candidate)) {
                value = candidate;
                return;
            }

            var previous = value;
            value = candidate;
            try {
                __LS_SetStateLink_value(__LS_StateLinksRetained);
                PublishStateChange(__Value_BelraLix_002eDocumentSource.Members.Value);
            }
            catch (Exception failure) {
                _ = value;
                value = previous;
                try {
                    __LS_SetStateLink_value(__LS_StateLinksRetained);
                    PublishStateChange(__Value_BelraLix_002eDocumentSource.Members.Value);
                }
                catch (Exception rollbackFailure) {
                    throw new AggregateException(
                        "State transition failed and its rollback also failed.",
                        failure,
                        rollbackFailure);
                }

                throw;
            }
        }

        private void __LS_InitializeOwnedStateCore()
        {
            global::BelraLix.StateOwnership.Initialize(this);
        }

        private void __LS_VisitOwnedStateCore(
            global::BelraLix.IStateOwnershipVisitor visitor)
        {
        }

        private void __LS_BindStateCollectionsCore()
        {
        }

        private void __LS_ValidateDeserializedStateCore()
        {
        }

        private void __LS_OnStateLink_value(
            global::BelraLix.IStateChangeSource source,
            in global::BelraLix.StateChange change)
        {
            PublishStateChange(source, in change);
        }

        private void __LS_SetStateLink_value(bool retained)
        {
            var observed = retained
                ? value as global::BelraLix.IStateChangeSource
                : null;
            if (ReferenceEquals(__lsStateLinkSource_value, observed)) {
                return;
            }

            var previous = __lsStateLinkSource_value;
            if (previous is not null) {
                previous.Changed -= __lsStateLinkHandler_value;
                if (previous is global::BelraLix.IStateLinkGraph previousGraph) {
                    previousGraph.ReleaseStateLinks();
                }
            }
            __lsStateLinkSource_value = null;
            if (observed is null) {
                return;
            }

            if (observed is global::BelraLix.IStateLinkGraph observedGraph) {
                observedGraph.RetainStateLinks();
            }
            __lsStateLinkSource_value = observed;
            __lsStateLinkHandler_value ??=
                __LS_OnStateLink_value;
            observed.Changed += __lsStateLinkHandler_value;
        }

        private void __LS_SetStateLinksRetainedCore(bool retained)
        {
            __LS_SetStateLink_value(retained);
        }

        private int __LS_FindStateGraphTargetsCore(
            global::BelraLix.IStateLinkGraph sourceRoot,
            global::BelraLix.IStateChangeSource source,
            ref global::BelraLix.IStateMemberReplay target)
        {
            var count = 0;
            if (sourceRoot is __Value_BelraLix_002eDocumentSource correspondingRoot) {
                var correspondingValue =
                    correspondingRoot.value as global::BelraLix.IStateChangeSource;
                var currentValue = value as global::BelraLix.IStateChangeSource;
                if (correspondingValue is global::BelraLix.IStateLinkGraph correspondingChild
                    && currentValue is global::BelraLix.IStateLinkGraph currentChild) {
                    count += currentChild.FindStateGraphTargets(
                        correspondingChild,
                        source,
                        ref target);
                }
                else if (ReferenceEquals(correspondingValue, source)
                    && correspondingValue is global::BelraLix.IStateMemberReplay) {
                    var currentValueReplay =
                        currentValue as global::BelraLix.IStateMemberReplay;
                    if (currentValueReplay is not null) {
                        target = currentValueReplay;
                        count++;
                    }
                }
            }

            return count;
        }

        private bool __LS_ReplayStateMemberCore(
            global::BelraLix.IStateMemberReplay source,
            StateMember member)
        {
            return false;
        }

        void global::BelraLix.IStateOwnershipContainer.VisitOwnedState(
            global::BelraLix.IStateOwnershipVisitor visitor)
        {
            __LS_VisitOwnedStateCore(visitor);
        }

        bool global::BelraLix.IStateMemberReplay.ReplayStateMember(
            global::BelraLix.IStateMemberReplay source,
            StateMember member)
        {
            if (source is null) {
                throw new System.ArgumentNullException(nameof(source));
            }
            if (!member.IsValid) {
                throw new System.ArgumentException(
                    "A generated member token is required.",
                    nameof(member));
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

        private bool __LS_StateLinksRetained =>
            __lsStateLinkRetainCount != 0;

        void global::BelraLix.IStateLinkGraph.RetainStateLinks()
        {
            if (__lsStateLinkTraversalActive) {
                throw new System.InvalidOperationException(
                    "State link graphs must be acyclic and cannot be traversed reentrantly.");
            }

            __lsStateLinkRetainCount = checked(__lsStateLinkRetainCount + 1);
            if (__lsStateLinkRetainCount != 1) {
                return;
            }

            __lsStateLinkTraversalActive = true;
            try {
                __LS_SetStateLinksRetainedCore(true);
            }
            catch (Exception linkFailure) {
                try {
                    __LS_SetStateLinksRetainedCore(false);
                }
                catch (Exception rollbackFailure) {
                    throw new AggregateException(
                        "State link retention failed and its rollback also failed.",
                        linkFailure,
                        rollbackFailure);
                }
                finally {
                    __lsStateLinkRetainCount = 0;
                }
                throw;
            }
            finally {
                __lsStateLinkTraversalActive = false;
            }
        }

        void global::BelraLix.IStateLinkGraph.ReleaseStateLinks()
        {
            if (__lsStateLinkTraversalActive) {
                throw new System.InvalidOperationException(
                    "State link graphs must be acyclic and cannot be traversed reentrantly.");
            }

            if (__lsStateLinkRetainCount == 0) {
                throw new System.InvalidOperationException(
                    "State links cannot be released without a matching retain.");
            }

            if (__lsStateLinkRetainCount != 1) {
                __lsStateLinkRetainCount--;
                return;
            }

            __lsStateLinkTraversalActive = true;
            try {
                __LS_SetStateLinksRetainedCore(false);
                __lsStateLinkRetainCount = 0;
            }
            finally {
                __lsStateLinkTraversalActive = false;
            }
        }

        int global::BelraLix.IStateLinkGraph.FindStateGraphTargets(
            global::BelraLix.IStateLinkGraph sourceRoot,
            global::BelraLix.IStateChangeSource source,
            ref global::BelraLix.IStateMemberReplay target)
        {
            if (__lsStateLinkTraversalActive) {
                throw new System.InvalidOperationException(
                    "State link graphs must be acyclic and cannot be traversed reentrantly.");
            }

            __lsStateLinkTraversalActive = true;
            try {
                var result = 0;
                if (sourceRoot is __Value_BelraLix_002eDocumentSource selfRoot
                    && ReferenceEquals(selfRoot, source)
                    && selfRoot is global::BelraLix.IStateMemberReplay selfSource) {
                    target = this;
                    result = 1;
                }
                return result
                    + __LS_FindStateGraphTargetsCore(
                        sourceRoot,
                        source,
                        ref target);
            }
            finally {
                __lsStateLinkTraversalActive = false;
            }
        }

        object global::BelraLix.IStateCopyable.CreateStateCopy(
            global::BelraLix.StateCopyContext context)
        {
            if (context is null) {
                throw new System.ArgumentNullException(nameof(context));
            }

            var copy =
                __LS_CreateStateCopyCore();
            if (copy is not null && copy.GetType() == GetType()) {
                context.Register(this, copy);
                copy.__LS_CopyStateCore(this, context);
            }
            else {
                copy =
                    (__Value_BelraLix_002eDocumentSource)global::BelraLix.StateCopy.CopyByReflection(this, context);
            }
            copy.__LS_FinishStateCopyCore();
            return copy;
        }

        void global::BelraLix.IStateCopyable.CopyStateFrom(
            object source,
            global::BelraLix.StateCopyContext context)
        {
            if (source is null) {
                throw new System.ArgumentNullException(nameof(source));
            }

            if (context is null) {
                throw new System.ArgumentNullException(nameof(context));
            }

            if (source.GetType() != GetType()) {
                throw new System.ArgumentException(
                    "A state replay requires a source of the same runtime type.",
                    nameof(source));
            }
            __LS_ReplayStateCore(source, context);
        }

        private __Value_BelraLix_002eDocumentSource __LS_CreateStateCopyCore()
            => new __Value_BelraLix_002eDocumentSource();

        private void __LS_CopyStateCore(object source, global::BelraLix.StateCopyContext context)
        {
            var typedSource = (__Value_BelraLix_002eDocumentSource)source;
            value = context.Copy(typedSource.value);
        }

        private void __LS_ReplayStateCore(object source, global::BelraLix.StateCopyContext context)
        {
            var typedSource = (__Value_BelraLix_002eDocumentSource)source;
            if (!context.TryReplay(value, typedSource.value)) {
                __LS_Set_value(context.Copy(typedSource.value));
            }
        }

        private void __LS_FinishStateCopyCore()
        {
            __LS_InitializeOwnedStateCore();
            __LS_BindStateCollectionsCore();
        }

        public static readonly global::BelraLix.PropertyValueAdapter<global::BelraLix.DocumentSource> Adapter =
            global::BelraLix.PropertyValueAdapters.Define<global::BelraLix.DocumentSource>(
                value => new __Value_BelraLix_002eDocumentSource { Value = value });

        public static class Members
        {
            public static readonly global::BelraLix.StateMember Value =
                global::BelraLix.StateMember.Create<
                    __Value_BelraLix_002eDocumentSource>(1);
        }
    }
}
