// Copy of __Value_BelraLix_002eRangeStateSelector from UniText.Runtime.BelraLix.Generated.cs, which is not in the build yet: drop this file when that one comes in.
using System;
using System.CodeDom.Compiler;
using BelraLix;
using UnityEngine;

namespace BelraLix.GeneratedPropertyValues
{
    [Serializable]
    #pragma warning disable CS0618
    internal sealed class __Value_BelraLix_002eRangeStateSelector : PropertyValue<RangeStateSelector>, IStateOwnershipContainer, IStateMemberReplay, IStateLinkGraph, IStateCopyable
    {
        public static readonly PropertyValueAdapter<RangeStateSelector> Adapter = PropertyValueAdapters.Define(
            (RangeStateSelector value) => new __Value_BelraLix_002eRangeStateSelector { Value = value });

        public static class Members
        {
            public static readonly StateMember Value = StateMember.Create<__Value_BelraLix_002eRangeStateSelector>(1);
        }
        [NonSerialized]
        private IStateChangeSource __lsStateLinkSource_value;
        [NonSerialized]
        private StateChangedHandler __lsStateLinkHandler_value;
        [NonSerialized]
        private int __lsStateLinkRetainCount;
        [NonSerialized]
        private bool __lsStateLinkTraversalActive;
        [SerializeReference]
        [TypeSelector]
        [StateField]
        [StateLink]
        private RangeStateSelector value;
        public override RangeStateSelector Value
        {
            get { return this.value; }
            set { this.SetValueState(value); }
        }
        private void SetValueState(RangeStateSelector candidate)
        {
            this.__LS_Set_value(candidate);
        }
        private void __LS_Set_value(RangeStateSelector candidate)
        {
            if (object.ReferenceEquals(value, candidate)) { value = candidate; return; }
            var __previous = value;
            value = candidate;
            try { this.__LS_SetStateLink_value(this.__LS_StateLinksRetained); this.PublishStateChange(__Value_BelraLix_002eRangeStateSelector.Members.Value); }
            catch (Exception exception)
            {
                _ = this.value;
                value = __previous;
                try { this.__LS_SetStateLink_value(this.__LS_StateLinksRetained); this.PublishStateChange(__Value_BelraLix_002eRangeStateSelector.Members.Value); }
                catch (Exception rollbackException) { throw new AggregateException("State transition failed and its rollback also failed.", exception, rollbackException); }
                throw;
            }
        }
        private void __LS_InitializeOwnedStateCore()
        {
            StateOwnership.Initialize(this);
        }

        private void __LS_VisitOwnedStateCore(IStateOwnershipVisitor visitor)
        {
        }

        private void __LS_BindStateCollectionsCore()
        {
        }

        private void __LS_ValidateDeserializedStateCore()
        {
        }
        private void __LS_OnStateLink_value(IStateChangeSource source, in StateChange change)
        {
            this.PublishStateChange(source, in change);
        }
        private void __LS_SetStateLink_value(bool retained)
        {
            IStateChangeSource __source = retained ? this.value as IStateChangeSource : null;
            if (object.ReferenceEquals(this.__lsStateLinkSource_value, __source))
                return;

            IStateChangeSource __previous = this.__lsStateLinkSource_value;
            if (__previous is not null)
            {
                __previous.Changed -= this.__lsStateLinkHandler_value;
                if (__previous is IStateLinkGraph __previousGraph)
                    __previousGraph.ReleaseStateLinks();
            }
            this.__lsStateLinkSource_value = null;
            if (__source is null)
                return;

            if (__source is IStateLinkGraph __graph)
                __graph.RetainStateLinks();
            this.__lsStateLinkSource_value = __source;
            if (this.__lsStateLinkHandler_value is null)
                this.__lsStateLinkHandler_value = this.__LS_OnStateLink_value;
            __source.Changed += this.__lsStateLinkHandler_value;
        }

        private void __LS_SetStateLinksRetainedCore(bool retained)
        {
            this.__LS_SetStateLink_value(retained);
        }

        private int __LS_FindStateGraphTargetsCore(IStateLinkGraph sourceRoot, IStateChangeSource source, ref IStateMemberReplay target)
        {
            var found = 0;
            if (sourceRoot is __Value_BelraLix_002eRangeStateSelector typedSource)
            {
                var originalRoot = typedSource.value as IStateChangeSource;
                var copiedRoot = this.value as IStateChangeSource;
                if (originalRoot is IStateLinkGraph originalGraph && copiedRoot is IStateLinkGraph copiedGraph)
                {
                    found += copiedGraph.FindStateGraphTargets(originalGraph, source, ref target);
                }
                else if (ReferenceEquals(originalRoot, source) && originalRoot is IStateMemberReplay && copiedRoot is IStateMemberReplay copiedTarget)
                {
                    target = copiedTarget;
                    found++;
                }
            }
            return found;
        }
        private bool __LS_ReplayStateMemberCore(IStateMemberReplay source, StateMember member)
        {
            return false;
        }
        void IStateOwnershipContainer.VisitOwnedState(IStateOwnershipVisitor visitor) { this.__LS_VisitOwnedStateCore(visitor); }
        bool IStateMemberReplay.ReplayStateMember(IStateMemberReplay source, StateMember member) 
        {
            if (source is null) throw new ArgumentNullException(nameof(source));
            if (!member.IsValid) throw new ArgumentException("A generated member token is required.", nameof(member));
            return this.__LS_ReplayStateMemberCore(source, member);
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        private void CaptureStateAfterDeserialize()
        {
            this.__LS_ValidateDeserializedStateCore();
            this.__LS_InitializeOwnedStateCore();
            this.__LS_BindStateCollectionsCore();
            
        }

        private bool __LS_StateLinksRetained => this.__lsStateLinkRetainCount != 0;
        void IStateLinkGraph.RetainStateLinks()
        {
            if (this.__lsStateLinkTraversalActive) throw new InvalidOperationException("State link graphs must be acyclic and cannot be traversed reentrantly.");
            this.__lsStateLinkRetainCount = checked(this.__lsStateLinkRetainCount + 1);
            if (this.__lsStateLinkRetainCount != 1)
                return;
            this.__lsStateLinkTraversalActive = true;
            try { this.__LS_SetStateLinksRetainedCore(true); }
            catch (Exception exception)
            {
                try
                {
                    try { this.__LS_SetStateLinksRetainedCore(false); }
                    catch (Exception rollbackException) { throw new AggregateException("State link retention failed and its rollback also failed.", exception, rollbackException); }
                }
                finally { this.__lsStateLinkRetainCount = 0; }
                throw;
            }
            finally { this.__lsStateLinkTraversalActive = false; }
        }
        void IStateLinkGraph.ReleaseStateLinks()
        {
            if (this.__lsStateLinkTraversalActive) throw new InvalidOperationException("State link graphs must be acyclic and cannot be traversed reentrantly.");
            if (this.__lsStateLinkRetainCount == 0) throw new InvalidOperationException("State links cannot be released without a matching retain.");
            if (this.__lsStateLinkRetainCount != 1)
            {
                this.__lsStateLinkRetainCount--;
                return;
            }
            this.__lsStateLinkTraversalActive = true;
            try { this.__LS_SetStateLinksRetainedCore(false); this.__lsStateLinkRetainCount = 0; }
            finally { this.__lsStateLinkTraversalActive = false; }
        }
        int IStateLinkGraph.FindStateGraphTargets(IStateLinkGraph sourceRoot, IStateChangeSource source, ref IStateMemberReplay target)
        {
            if (this.__lsStateLinkTraversalActive) throw new InvalidOperationException("State link graphs must be acyclic and cannot be traversed reentrantly.");
            this.__lsStateLinkTraversalActive = true;
            try
            {
                var found = 0;
                if (sourceRoot is __Value_BelraLix_002eRangeStateSelector typedRoot && ReferenceEquals(typedRoot, source) && typedRoot is IStateMemberReplay copiedTarget)
                {
                    target = this;
                    found++;
                }
                return found + this.__LS_FindStateGraphTargetsCore(sourceRoot, source, ref target);
            }
            finally { this.__lsStateLinkTraversalActive = false; }
        }
        object IStateCopyable.CreateStateCopy(StateCopyContext context)
        {
            if (context is null) throw new ArgumentNullException(nameof(context));
            var copy = this.__LS_CreateStateCopyCore();
            if (copy is not null && copy.GetType() == this.GetType())
            {
                context.Register(this, copy);
                copy.__LS_CopyStateCore(this, context);
            }
            else copy = (__Value_BelraLix_002eRangeStateSelector)StateCopy.CopyByReflection(this, context);
            copy.__LS_FinishStateCopyCore();
            return copy;
        }

        void IStateCopyable.CopyStateFrom(object source, StateCopyContext context)
        {
            if (source is null) throw new ArgumentNullException(nameof(source));
            if (context is null) throw new ArgumentNullException(nameof(context));
            if (source.GetType() != this.GetType()) throw new ArgumentException("A state replay requires a source of the same runtime type.", nameof(source));
            this.__LS_ReplayStateCore(source, context);
        }

        private __Value_BelraLix_002eRangeStateSelector __LS_CreateStateCopyCore() { return new __Value_BelraLix_002eRangeStateSelector(); }

        private void __LS_CopyStateCore(object source, StateCopyContext context)
        {
            var __typed = (__Value_BelraLix_002eRangeStateSelector)source;
            value = context.Copy(__typed.value);
        }

        private void __LS_ReplayStateCore(object source, StateCopyContext context)
        {
            var __typed = (__Value_BelraLix_002eRangeStateSelector)source;
            if (!context.TryReplay(this.value, __typed.value))
                this.__LS_Set_value(context.Copy(__typed.value));
        }

        private void __LS_FinishStateCopyCore()
        {
            this.__LS_InitializeOwnedStateCore();
            this.__LS_BindStateCollectionsCore();
        }
    }
}
