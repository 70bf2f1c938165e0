using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Scripting;
using UnityEngine.Scripting.APIUpdating;

namespace BelraLix.GeneratedPropertyValues {
    [Serializable]
    internal sealed class __Value_BelraLix_002eTextCommand : global::BelraLix.PropertyValue<global::BelraLix.TextCommand>, global::BelraLix.IStateOwnershipContainer, global::BelraLix.IStateMemberReplay, global::BelraLix.IStateLinkGraph, global::BelraLix.IStateCopyable {
        [SerializeReference]
        [global::BelraLix.TypeSelector(new Type[] { })]
        [global::BelraLix.StateField]
        [global::BelraLix.StateLink]
        private global::BelraLix.TextCommand value;
        [NonSerialized]
        private global::BelraLix.IStateChangeSource __lsStateLinkSource_value;
        [NonSerialized]
        private global::BelraLix.StateChangedHandler __lsStateLinkHandler_value;
        [NonSerialized]
        private int __lsStateLinkRetainCount;
        [NonSerialized]
        private bool __lsStateLinkTraversalActive;

        /// <inheritdoc cref="global::BelraLix.PropertyValue{T}.Value"/>
        public override global::BelraLix.TextCommand Value { get => value; set => SetValueState(value); }
        private void SetValueState(global::BelraLix.TextCommand candidate) => __LS_Set_value(candidate);

        private void __LS_Set_value(global::BelraLix.TextCommand candidate) {
            if (ReferenceEquals(this.value, candidate)) {
                this.value = candidate;
                return;
            }
            var __ls_oldValue = this.value;
            this.value = candidate;
            try {
                __LS_SetStateLink_value(__LS_StateLinksRetained);
                PublishStateChange(Members.Value);
            } catch (Exception ex) {
                _ = this.value;
                this.value = __ls_oldValue;
                try {
                    __LS_SetStateLink_value(__LS_StateLinksRetained);
                    PublishStateChange(Members.Value);
                } catch (Exception rollbackException) {
                    throw new AggregateException("State transition failed and its rollback also failed.", ex, rollbackException);
                }
                throw;
            }
        }

        private void __LS_InitializeOwnedStateCore() {
            global::BelraLix.StateOwnership.Initialize(this);
        }

        private void __LS_VisitOwnedStateCore(global::BelraLix.IStateOwnershipVisitor visitor) {
        }

        private void __LS_BindStateCollectionsCore() {
        }

        private void __LS_ValidateDeserializedStateCore() {
        }

        private void __LS_OnStateLink_value(global::BelraLix.IStateChangeSource source, in global::BelraLix.StateChange change) {
            PublishStateChange(source, change);
        }

        private void __LS_SetStateLink_value(bool retained) {
            var currentSource = retained ? this.value as global::BelraLix.IStateChangeSource : null;
            if (ReferenceEquals(__lsStateLinkSource_value, currentSource)) {
                return;
            }

            var previousSource = __lsStateLinkSource_value;
            if (previousSource is not null) {
                previousSource.Changed -= __lsStateLinkHandler_value;
                if (previousSource is global::BelraLix.IStateLinkGraph previousGraph) {
                    previousGraph.ReleaseStateLinks();
                }
            }
            __lsStateLinkSource_value = null;

            if (currentSource is null) {
                return;
            }

            if (currentSource is global::BelraLix.IStateLinkGraph currentGraph) {
                currentGraph.RetainStateLinks();
            }
            __lsStateLinkSource_value = currentSource;
            __lsStateLinkHandler_value ??= __LS_OnStateLink_value;
            currentSource.Changed += __lsStateLinkHandler_value;
        }

        private void __LS_SetStateLinksRetainedCore(bool retained) => __LS_SetStateLink_value(retained);

        private int __LS_FindStateGraphTargetsCore(global::BelraLix.IStateLinkGraph sourceRoot, global::BelraLix.IStateChangeSource source, ref global::BelraLix.IStateMemberReplay target) {
            var count = 0;

            if (sourceRoot is __Value_BelraLix_002eTextCommand root) {
                var rootSource = root.value as global::BelraLix.IStateChangeSource;
                var ownSource = this.value as global::BelraLix.IStateChangeSource;
                if (rootSource is global::BelraLix.IStateLinkGraph rootGraph && ownSource is global::BelraLix.IStateLinkGraph ownGraph) {
                    count += ownGraph.FindStateGraphTargets(rootGraph, source, ref target);
                }
                else if (ReferenceEquals(rootSource, source) && rootSource is global::BelraLix.IStateMemberReplay && ownSource is global::BelraLix.IStateMemberReplay member) {
                    target = member;
                    count++;
                }
            }
            return count;
        }

        private bool __LS_ReplayStateMemberCore(global::BelraLix.IStateMemberReplay source, global::BelraLix.StateMember member) => false;

        void global::BelraLix.IStateOwnershipContainer.VisitOwnedState(global::BelraLix.IStateOwnershipVisitor visitor) {
            __LS_VisitOwnedStateCore(visitor);
        }

        bool global::BelraLix.IStateMemberReplay.ReplayStateMember(global::BelraLix.IStateMemberReplay source, global::BelraLix.StateMember member) {
            if (source is null) {
                throw new ArgumentNullException(nameof(source));
            }
            if (!member.IsValid) {
                throw new ArgumentException("A generated member token is required.", nameof(member));
            }

            return __LS_ReplayStateMemberCore(source, member);
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        private void CaptureStateAfterDeserialize() {
            __LS_ValidateDeserializedStateCore();
            __LS_InitializeOwnedStateCore();
            __LS_BindStateCollectionsCore();
        }

        private bool __LS_StateLinksRetained => __lsStateLinkRetainCount != 0;

        void global::BelraLix.IStateLinkGraph.RetainStateLinks() {
            if (__lsStateLinkTraversalActive) {
                throw new InvalidOperationException("State link graphs must be acyclic and cannot be traversed reentrantly.");
            }
            __lsStateLinkRetainCount = checked(__lsStateLinkRetainCount + 1);
            if (__lsStateLinkRetainCount != 1) {
                return;
            }

            __lsStateLinkTraversalActive = true;
            try {
                __LS_SetStateLinksRetainedCore(true);
            } catch (Exception ex) {
                try {
                    try {
                        __LS_SetStateLinksRetainedCore(false);
                    } catch (Exception rollbackException) {
                        throw new AggregateException("State link retention failed and its rollback also failed.", ex, rollbackException);
                    }
                } finally {
                    __lsStateLinkRetainCount = 0;
                }
                throw;
            } finally {
                __lsStateLinkTraversalActive = false;
            }
        }

        void global::BelraLix.IStateLinkGraph.ReleaseStateLinks() {
            if (__lsStateLinkTraversalActive) {
                throw new InvalidOperationException("State link graphs must be acyclic and cannot be traversed reentrantly.");
            }
            if (__lsStateLinkRetainCount == 0) {
                throw new InvalidOperationException("State links cannot be released without a matching retain.");
            }
            if (__lsStateLinkRetainCount != 1) {
                __lsStateLinkRetainCount--;
                return;
            }

            __lsStateLinkTraversalActive = true;
            try {
                __LS_SetStateLinksRetainedCore(false);
                __lsStateLinkRetainCount = 0;
            } finally {
                __lsStateLinkTraversalActive = false;
            }
        }

        int global::BelraLix.IStateLinkGraph.FindStateGraphTargets(global::BelraLix.IStateLinkGraph sourceRoot, global::BelraLix.IStateChangeSource source, ref global::BelraLix.IStateMemberReplay target) {
            if (__lsStateLinkTraversalActive) {
                throw new InvalidOperationException("State link graphs must be acyclic and cannot be traversed reentrantly.");
            }

            __lsStateLinkTraversalActive = true;
            try {
                var count = 0;
                if (sourceRoot is __Value_BelraLix_002eTextCommand root && ReferenceEquals(root, source) && root is not null) {
                    target = this;
                    count = 1;
                }

                return count + __LS_FindStateGraphTargetsCore(sourceRoot, source, ref target);
            } finally {
                __lsStateLinkTraversalActive = false;
            }
        }

        object global::BelraLix.IStateCopyable.CreateStateCopy(global::BelraLix.StateCopyContext context) {
            if (context is null) {
                throw new ArgumentNullException(nameof(context));
            }

            var copy = __LS_CreateStateCopyCore();
            if (copy is not null && copy.GetType() == GetType()) {
                context.Register(this, copy);
                copy.__LS_CopyStateCore(this, context);
            }
            else {
                copy = (__Value_BelraLix_002eTextCommand)global::BelraLix.StateCopy.CopyByReflection(this, context);
            }
            copy.__LS_FinishStateCopyCore();
            return copy;
        }

        void global::BelraLix.IStateCopyable.CopyStateFrom(object source, global::BelraLix.StateCopyContext context) {
            if (source is null) {
                throw new ArgumentNullException(nameof(source));
            }
            if (context is null) {
                throw new ArgumentNullException(nameof(context));
            }
            if (source.GetType() != GetType()) {
                throw new ArgumentException("A state replay requires a source of the same runtime type.", nameof(source));
            }

            __LS_ReplayStateCore(source, context);
        }

        private __Value_BelraLix_002eTextCommand __LS_CreateStateCopyCore() => new();

        private void __LS_CopyStateCore(object source, global::BelraLix.StateCopyContext context) {
            var state = (__Value_BelraLix_002eTextCommand)source;
            value = context.Copy(state.value);
        }

        private void __LS_ReplayStateCore(object source, global::BelraLix.StateCopyContext context) {
            var state = (__Value_BelraLix_002eTextCommand)source;
            if (!context.TryReplay(value, state.value)) {
                __LS_Set_value(context.Copy(state.value));
            }
        }

        private void __LS_FinishStateCopyCore() {
            __LS_InitializeOwnedStateCore();
            __LS_BindStateCollectionsCore();
        }

        public static readonly global::BelraLix.PropertyValueAdapter<global::BelraLix.TextCommand> Adapter =
            global::BelraLix.PropertyValueAdapters.Define<global::BelraLix.TextCommand>(static value => new __Value_BelraLix_002eTextCommand { Value = value });

        public static class Members {
            public static readonly global::BelraLix.StateMember Value = global::BelraLix.StateMember.Create<__Value_BelraLix_002eTextCommand>(1);
        }
    }
}
