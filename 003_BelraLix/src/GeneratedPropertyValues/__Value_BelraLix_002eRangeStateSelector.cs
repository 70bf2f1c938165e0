namespace BelraLix.GeneratedPropertyValues
{
    using System;
    using System.CodeDom.Compiler;

    [Serializable]
    internal sealed class __Value_BelraLix_002eRangeStateSelector : global::BelraLix.PropertyValue<global::BelraLix.RangeStateSelector>, global::BelraLix.IStateOwnershipContainer, global::BelraLix.IStateMemberReplay, global::BelraLix.IStateLinkGraph, global::BelraLix.IStateCopyable
    {
        [global::UnityEngine.SerializeReference, global::BelraLix.TypeSelector(), global::BelraLix.StateField, global::BelraLix.StateLink]
        private global::BelraLix.RangeStateSelector value;

        [NonSerialized]
        private global::BelraLix.IStateChangeSource __lsStateLinkSource_value;

        [NonSerialized]
        private global::BelraLix.StateChangedHandler __lsStateLinkHandler_value;

        [NonSerialized]
        private int __lsStateLinkRetainCount;

        [NonSerialized]
        private bool __lsStateLinkTraversalActive;

        public static readonly global::BelraLix.PropertyValueAdapter<global::BelraLix.RangeStateSelector> Adapter = global::BelraLix.PropertyValueAdapters.Define<global::BelraLix.RangeStateSelector>(value => new __Value_BelraLix_002eRangeStateSelector { Value = value });

        public __Value_BelraLix_002eRangeStateSelector()
        {
        }

        public override global::BelraLix.RangeStateSelector Value
        {
            get => value;
            set => SetValueState(value);
        }

        private void SetValueState(global::BelraLix.RangeStateSelector candidate)
        {
            __LS_Set_value(candidate);
        }

        private void __LS_Set_value(global::BelraLix.RangeStateSelector candidate)
        {
            if (ReferenceEquals(value, candidate))
            {
                value = candidate;
                return;
            }

            global::BelraLix.RangeStateSelector previousValue = value;
            value = candidate;
            try
            {
                __LS_SetStateLink_value(__LS_StateLinksRetained);
                PublishStateChange(Members.Value);
            }
            catch (Exception exception)
            {
                _ = this.value;
                value = previousValue;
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

        void global::BelraLix.IStateOwnershipContainer.VisitOwnedState(global::BelraLix.IStateOwnershipVisitor visitor)
        {
            __LS_VisitOwnedStateCore(visitor);
        }

        private void __LS_OnStateLink_value(global::BelraLix.IStateChangeSource source, in global::BelraLix.StateChange change)
        {
            PublishStateChange(source, in change);
        }

        private void __LS_SetStateLink_value(bool retained)
        {
            global::BelraLix.IStateChangeSource target = retained ? value as global::BelraLix.IStateChangeSource : null;
            if (ReferenceEquals(__lsStateLinkSource_value, target))
            {
                return;
            }

            global::BelraLix.IStateChangeSource previousSource = __lsStateLinkSource_value;
            if (previousSource is not null)
            {
                previousSource.Changed -= __lsStateLinkHandler_value;
                if (previousSource is global::BelraLix.IStateLinkGraph previousLinkGraph)
                {
                    previousLinkGraph.ReleaseStateLinks();
                }
            }

            __lsStateLinkSource_value = null;
            if (target is null)
            {
                return;
            }

            if (target is global::BelraLix.IStateLinkGraph linkGraph)
            {
                linkGraph.RetainStateLinks();
            }

            __lsStateLinkSource_value = target;
            __lsStateLinkHandler_value ??= new global::BelraLix.StateChangedHandler(__LS_OnStateLink_value);
            target.Changed += __lsStateLinkHandler_value;
        }

        private void __LS_SetStateLinksRetainedCore(bool retained)
        {
            __LS_SetStateLink_value(retained);
        }

        void global::BelraLix.IStateLinkGraph.RetainStateLinks()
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
            catch (Exception exception)
            {
                try
                {
                    try
                    {
                        __LS_SetStateLinksRetainedCore(false);
                    }
                    catch (Exception rollbackException)
                    {
                        throw new AggregateException("State link retention failed and its rollback also failed.", exception, rollbackException);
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

        void global::BelraLix.IStateLinkGraph.ReleaseStateLinks()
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

        private int __LS_FindStateGraphTargetsCore(global::BelraLix.IStateLinkGraph sourceRoot, global::BelraLix.IStateChangeSource source, ref global::BelraLix.IStateMemberReplay target)
        {
            int targets = 0;
            if (sourceRoot is __Value_BelraLix_002eRangeStateSelector sourceRootTyped)
            {
                global::BelraLix.IStateChangeSource previousSource = sourceRootTyped.value as global::BelraLix.IStateChangeSource;
                global::BelraLix.IStateChangeSource currentSource = value as global::BelraLix.IStateChangeSource;
                if (previousSource is global::BelraLix.IStateLinkGraph previousLinkGraph && currentSource is global::BelraLix.IStateLinkGraph currentLinkGraph)
                {
                    targets += currentLinkGraph.FindStateGraphTargets(previousLinkGraph, source, ref target);
                }
                else if (ReferenceEquals(previousSource, source) && previousSource is global::BelraLix.IStateMemberReplay && currentSource is global::BelraLix.IStateMemberReplay currentTarget)
                {
                    target = currentTarget;
                    targets++;
                }
            }
            return targets;
        }

        int global::BelraLix.IStateLinkGraph.FindStateGraphTargets(global::BelraLix.IStateLinkGraph sourceRoot, global::BelraLix.IStateChangeSource source, ref global::BelraLix.IStateMemberReplay target)
        {
            if (__lsStateLinkTraversalActive)
            {
                throw new InvalidOperationException("State link graphs must be acyclic and cannot be traversed reentrantly.");
            }

            __lsStateLinkTraversalActive = true;
            try
            {
                int targets = 0;
                if (sourceRoot is __Value_BelraLix_002eRangeStateSelector sourceRootSelf && ReferenceEquals(sourceRootSelf, source))
                {
                    target = this;
                    targets = 1;
                }
                return targets + __LS_FindStateGraphTargetsCore(sourceRoot, source, ref target);
            }
            finally
            {
                __lsStateLinkTraversalActive = false;
            }
        }

        private bool __LS_ReplayStateMemberCore(global::BelraLix.IStateMemberReplay source, global::BelraLix.StateMember member)
        {
            return false;
        }

        bool global::BelraLix.IStateMemberReplay.ReplayStateMember(global::BelraLix.IStateMemberReplay source, global::BelraLix.StateMember member)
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

        private bool __LS_StateLinksRetained => __lsStateLinkRetainCount != 0;

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        private void CaptureStateAfterDeserialize()
        {
            __LS_ValidateDeserializedStateCore();
            __LS_InitializeOwnedStateCore();
            __LS_BindStateCollectionsCore();
        }

        object global::BelraLix.IStateCopyable.CreateStateCopy(global::BelraLix.StateCopyContext context)
        {
            if (context is null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            __Value_BelraLix_002eRangeStateSelector copy = __LS_CreateStateCopyCore();
            if (copy is not null && copy.GetType() == GetType())
            {
                context.Register(this, copy);
                copy.__LS_CopyStateCore(this, context);
            }
            else
            {
                copy = (__Value_BelraLix_002eRangeStateSelector)global::BelraLix.StateCopy.CopyByReflection(this, context);
            }

            copy.__LS_FinishStateCopyCore();
            return copy;
        }

        void global::BelraLix.IStateCopyable.CopyStateFrom(object source, global::BelraLix.StateCopyContext context)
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

        private __Value_BelraLix_002eRangeStateSelector __LS_CreateStateCopyCore()
        {
            return new __Value_BelraLix_002eRangeStateSelector();
        }

        private void __LS_CopyStateCore(object source, global::BelraLix.StateCopyContext context)
        {
            __Value_BelraLix_002eRangeStateSelector typedSource = (__Value_BelraLix_002eRangeStateSelector)source;
            value = context.Copy<global::BelraLix.RangeStateSelector>(typedSource.value);
        }

        private void __LS_ReplayStateCore(object source, global::BelraLix.StateCopyContext context)
        {
            __Value_BelraLix_002eRangeStateSelector typedSource = (__Value_BelraLix_002eRangeStateSelector)source;

            if (!context.TryReplay<global::BelraLix.RangeStateSelector>(value, typedSource.value))
            {
                __LS_Set_value(context.Copy<global::BelraLix.RangeStateSelector>(typedSource.value));
            }
        }

        private void __LS_FinishStateCopyCore()
        {
            __LS_InitializeOwnedStateCore();
            __LS_BindStateCollectionsCore();
        }

        public static class Members
        {
            public static readonly global::BelraLix.StateMember Value = global::BelraLix.StateMember.Create<__Value_BelraLix_002eRangeStateSelector>(1);
        }
    }
}
