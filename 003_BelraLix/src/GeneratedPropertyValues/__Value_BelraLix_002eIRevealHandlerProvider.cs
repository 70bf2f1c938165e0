using System;

namespace BelraLix.GeneratedPropertyValues
{
    [Serializable]
    internal sealed class __Value_BelraLix_002eIRevealHandlerProvider : PropertyValue<IRevealHandlerProvider>, IStateOwnershipContainer, IStateMemberReplay, IStateLinkGraph, IStateCopyable
    {
        [UnityEngine.SerializeReference]
        [TypeSelector(new Type[] { })]
        [StateField]
        [StateLink]
        private IRevealHandlerProvider value;

        [NonSerialized]
        private IStateChangeSource __lsStateLinkSource_value;

        [NonSerialized]
        private StateChangedHandler __lsStateLinkHandler_value;

        [NonSerialized]
        private int __lsStateLinkRetainCount;

        [NonSerialized]
        private bool __lsStateLinkTraversalActive;

        public override IRevealHandlerProvider Value
        {
            get => value;
            set => SetValueState(value);
        }

        private void SetValueState(IRevealHandlerProvider candidate)
        {
            __LS_Set_value(candidate);
        }

        private void __LS_Set_value(IRevealHandlerProvider candidate)
        {
            if (ReferenceEquals(value, candidate))
            {
                value = candidate;
                return;
            }

            IRevealHandlerProvider previous = value;
            value = candidate;
            try
            {
                __LS_SetStateLink_value(__LS_StateLinksRetained);
                PublishStateChange(Members.Value);
            }
            catch (Exception transitionError)
            {
                value = previous;
                try
                {
                    __LS_SetStateLink_value(__LS_StateLinksRetained);
                    PublishStateChange(Members.Value);
                }
                catch (Exception rollbackError)
                {
                    throw new AggregateException("State transition failed and its rollback also failed.", transitionError, rollbackError);
                }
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
            PublishStateChange(source, in change);
        }

        private void __LS_SetStateLink_value(bool retained)
        {
            IStateChangeSource next = retained ? value as IStateChangeSource : null;
            if (ReferenceEquals(__lsStateLinkSource_value, next))
                return;

            IStateChangeSource current = __lsStateLinkSource_value;
            if (current != null)
            {
                current.Changed -= __lsStateLinkHandler_value;
                if (current is IStateLinkGraph currentGraph)
                    currentGraph.ReleaseStateLinks();
            }

            __lsStateLinkSource_value = null;
            if (next == null)
                return;

            if (next is IStateLinkGraph nextGraph)
                nextGraph.RetainStateLinks();

            __lsStateLinkSource_value = next;
            if (__lsStateLinkHandler_value == null)
                __lsStateLinkHandler_value = __LS_OnStateLink_value;
            next.Changed += __lsStateLinkHandler_value;
        }

        private void __LS_SetStateLinksRetainedCore(bool retained)
        {
            __LS_SetStateLink_value(retained);
        }

        private int __LS_FindStateGraphTargetsCore(IStateLinkGraph sourceRoot, IStateChangeSource source, ref IStateMemberReplay target)
        {
            int found = 0;
            if (sourceRoot is __Value_BelraLix_002eIRevealHandlerProvider other)
            {
                IStateChangeSource otherSource = other.value as IStateChangeSource;
                IStateChangeSource ownSource = value as IStateChangeSource;
                if (otherSource is IStateLinkGraph otherGraph && ownSource is IStateLinkGraph ownGraph)
                {
                    found += ownGraph.FindStateGraphTargets(otherGraph, source, ref target);
                }
                else if (ReferenceEquals(otherSource, source) && otherSource is IStateMemberReplay && ownSource is IStateMemberReplay ownReplay)
                {
                    target = ownReplay;
                    found++;
                }
            }
            return found;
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
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (!member.IsValid)
                throw new ArgumentException("A generated member token is required.", nameof(member));
            return __LS_ReplayStateMemberCore(source, member);
        }

        [System.CodeDom.Compiler.GeneratedCode("BelraLix.StateCodeGen", "1.0")]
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
                throw new InvalidOperationException("State link graphs must be acyclic and cannot be traversed reentrantly.");

            __lsStateLinkRetainCount = checked(__lsStateLinkRetainCount + 1);
            if (__lsStateLinkRetainCount != 1)
                return;

            __lsStateLinkTraversalActive = true;
            try
            {
                __LS_SetStateLinksRetainedCore(true);
            }
            catch (Exception retainError)
            {
                try
                {
                    try
                    {
                        __LS_SetStateLinksRetainedCore(false);
                    }
                    catch (Exception rollbackError)
                    {
                        throw new AggregateException("State link retention failed and its rollback also failed.", retainError, rollbackError);
                    }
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
                throw new InvalidOperationException("State link graphs must be acyclic and cannot be traversed reentrantly.");
            if (__lsStateLinkRetainCount == 0)
                throw new InvalidOperationException("State links cannot be released without a matching retain.");

            if (__lsStateLinkRetainCount != 1)
            {
                __lsStateLinkRetainCount--;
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
                throw new InvalidOperationException("State link graphs must be acyclic and cannot be traversed reentrantly.");

            __lsStateLinkTraversalActive = true;
            try
            {
                int found = 0;
                if (sourceRoot is __Value_BelraLix_002eIRevealHandlerProvider root && ReferenceEquals(root, source))
                {
                    target = this;
                    found = 1;
                }
                return found + __LS_FindStateGraphTargetsCore(sourceRoot, source, ref target);
            }
            finally
            {
                __lsStateLinkTraversalActive = false;
            }
        }

        object IStateCopyable.CreateStateCopy(StateCopyContext context)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            __Value_BelraLix_002eIRevealHandlerProvider copy = __LS_CreateStateCopyCore();
            if (copy != null && copy.GetType() == GetType())
            {
                context.Register(this, copy);
                copy.__LS_CopyStateCore(this, context);
            }
            else
            {
                copy = (__Value_BelraLix_002eIRevealHandlerProvider)StateCopy.CopyByReflection(this, context);
            }
            copy.__LS_FinishStateCopyCore();
            return copy;
        }

        void IStateCopyable.CopyStateFrom(object source, StateCopyContext context)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (context == null)
                throw new ArgumentNullException(nameof(context));
            if (source.GetType() != GetType())
                throw new ArgumentException("A state replay requires a source of the same runtime type.", nameof(source));
            __LS_ReplayStateCore(source, context);
        }

        private __Value_BelraLix_002eIRevealHandlerProvider __LS_CreateStateCopyCore()
        {
            return new __Value_BelraLix_002eIRevealHandlerProvider();
        }

        private void __LS_CopyStateCore(object source, StateCopyContext context)
        {
            var other = (__Value_BelraLix_002eIRevealHandlerProvider)source;
            value = context.Copy<IRevealHandlerProvider>(other.value);
        }

        private void __LS_ReplayStateCore(object source, StateCopyContext context)
        {
            var other = (__Value_BelraLix_002eIRevealHandlerProvider)source;
            if (!context.TryReplay<IRevealHandlerProvider>(value, other.value))
                __LS_Set_value(context.Copy<IRevealHandlerProvider>(other.value));
        }

        private void __LS_FinishStateCopyCore()
        {
            __LS_InitializeOwnedStateCore();
            __LS_BindStateCollectionsCore();
        }

        public __Value_BelraLix_002eIRevealHandlerProvider()
        {
        }

        public static readonly PropertyValueAdapter<IRevealHandlerProvider> Adapter = PropertyValueAdapters.Define<IRevealHandlerProvider>(
            provider => new __Value_BelraLix_002eIRevealHandlerProvider { Value = provider });

        public static class Members
        {
            public static readonly StateMember Value = StateMember.Create<__Value_BelraLix_002eIRevealHandlerProvider>(1);
        }
    }
}
