using System;
using UnityEngine;

namespace BelraLix.GeneratedPropertyValues
{
    [Serializable]
    internal sealed class __Value_BelraLix_002eICommandTitle : PropertyValue<ICommandTitle>, IStateOwnershipContainer, IStateMemberReplay, IStateLinkGraph, IStateCopyable
    {
        [SerializeReference, TypeSelector(new System.Type[] { })]
        [StateField, StateLink]
        private ICommandTitle value;

        [NonSerialized]
        private IStateChangeSource __localSource_value;

        [NonSerialized]
        private StateChangedHandler __localHandler_value;

        [NonSerialized]
        private int __localRetainCount_value;

        [NonSerialized]
        private bool __localTraversalActive_value;

        public static readonly PropertyValueAdapter<ICommandTitle> Adapter =
            PropertyValueAdapters.Define<ICommandTitle>(static value => new __Value_BelraLix_002eICommandTitle { Value = value });

        public static class Members
        {
            public static readonly StateMember Value = StateMember.Create<__Value_BelraLix_002eICommandTitle>((ushort)1);
        }

        public override ICommandTitle Value
        {
            get => value;
            set => SetValueState(value);
        }

        private void SetValueState(ICommandTitle candidate)
        {
            __LS_Set_value(candidate);
        }

        private void __LS_Set_value(ICommandTitle candidate)
        {
            if (ReferenceEquals(value, candidate))
            {
                value = candidate;
                return;
            }
            var oldValue = value;
            value = candidate;
            try
            {
                __LS_SetStateLink_value(__LS_StateLinksRetained);
                PublishStateChange(Members.Value);
            }
            catch (Exception exception)
            {
                _ = value;
                value = oldValue;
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
            PublishStateChange(source, change);
        }

        private void __LS_SetStateLink_value(bool retained)
        {
            var newSource = retained ? value as IStateChangeSource : null;
            if (ReferenceEquals(__localSource_value, newSource))
            {
                return;
            }
            var oldSource = __localSource_value;
            if (oldSource != null)
            {
                oldSource.Changed -= __localHandler_value;
                if (oldSource is IStateLinkGraph oldSourceGraph)
                {
                    oldSourceGraph.ReleaseStateLinks();
                }
            }
            __localSource_value = null;
            if (newSource == null)
            {
                return;
            }
            if (newSource is IStateLinkGraph newSourceGraph)
            {
                newSourceGraph.RetainStateLinks();
            }
            __localSource_value = newSource;
            __localHandler_value ??= __LS_OnStateLink_value;
            newSource.Changed += __localHandler_value;
        }

        private void __LS_SetStateLinksRetainedCore(bool retained)
        {
            __LS_SetStateLink_value(retained);
        }

        private int __LS_FindStateGraphTargetsCore(IStateLinkGraph sourceRoot, IStateChangeSource source, ref IStateMemberReplay target)
        {
            var count = 0;
            if (sourceRoot is __Value_BelraLix_002eICommandTitle sourceLink)
            {
                var oldSource = sourceLink.value as IStateChangeSource;
                var newSource = value as IStateChangeSource;
                var oldSourceGraph = oldSource as IStateLinkGraph;
                if (oldSourceGraph != null &&
                    newSource is IStateLinkGraph newSourceGraph)
                {
                    count += newSourceGraph.FindStateGraphTargets(oldSourceGraph, source, ref target);
                }
                else if (ReferenceEquals(oldSource, source) &&
                    oldSource is IStateMemberReplay &&
                    newSource is IStateMemberReplay newSourceReplay)
                {
                    target = newSourceReplay;
                    count++;
                }
            }
            return count;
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
            {
                throw new ArgumentNullException(nameof(source));
            }
            if (!member.IsValid)
            {
                throw new ArgumentException("A generated member token is required.", nameof(member));
            }
            return __LS_ReplayStateMemberCore(source, member);
        }
        [System.CodeDom.Compiler.GeneratedCodeAttribute("BelraLix.StateCodeGen", "1.0")]
        private void CaptureStateAfterDeserialize()
        {
            __LS_ValidateDeserializedStateCore();
            __LS_InitializeOwnedStateCore();
            __LS_BindStateCollectionsCore();
        }

        private bool __LS_StateLinksRetained
        {
            get => __localRetainCount_value != 0;
        }

        void IStateLinkGraph.RetainStateLinks()
        {
            if (__localTraversalActive_value)
            {
                throw new InvalidOperationException("State link graphs must be acyclic and cannot be traversed reentrantly.");
            }
            __localRetainCount_value = checked(__localRetainCount_value + 1);
            if (__localRetainCount_value != 1)
            {
                return;
            }
            __localTraversalActive_value = true;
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
                        throw new AggregateException(
                            "State link retention failed and its rollback also failed.",
                            exception,
                            rollbackException);
                    }
                }
                finally
                {
                    __localRetainCount_value = 0;
                }
                throw;
            }
            finally
            {
                __localTraversalActive_value = false;
            }
        }

        void IStateLinkGraph.ReleaseStateLinks()
        {
            if (__localTraversalActive_value)
            {
                throw new InvalidOperationException("State link graphs must be acyclic and cannot be traversed reentrantly.");
            }
            if (__localRetainCount_value == 0)
            {
                throw new InvalidOperationException("State links cannot be released without a matching retain.");
            }
            if (__localRetainCount_value != 1)
            {
                __localRetainCount_value--;
                return;
            }
            __localTraversalActive_value = true;
            try
            {
                __LS_SetStateLinksRetainedCore(false);
                __localRetainCount_value = 0;
            }
            finally
            {
                __localTraversalActive_value = false;
            }
        }

        int IStateLinkGraph.FindStateGraphTargets(IStateLinkGraph sourceRoot, IStateChangeSource source, ref IStateMemberReplay target)
        {
            if (__localTraversalActive_value)
            {
                throw new InvalidOperationException("State link graphs must be acyclic and cannot be traversed reentrantly.");
            }
            __localTraversalActive_value = true;
            try
            {
                var count = 0;
                if (sourceRoot is __Value_BelraLix_002eICommandTitle root &&
                    ReferenceEquals(root, source))
                {
                    target = this;
                    count = 1;
                }
                return count + __LS_FindStateGraphTargetsCore(sourceRoot, source, ref target);
            }
            finally
            {
                __localTraversalActive_value = false;
            }
        }

        object IStateCopyable.CreateStateCopy(StateCopyContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }
            var result = __LS_CreateStateCopyCore();
            if (result?.GetType() == GetType())
            {
                context.Register(this, result);
                result.__LS_CopyStateCore(this, context);
            }
            else
            {
                result = (__Value_BelraLix_002eICommandTitle)StateCopy.CopyByReflection(this, context);
            }
            result.__LS_FinishStateCopyCore();
            return result;
        }

        void IStateCopyable.CopyStateFrom(object source, StateCopyContext context)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }
            if (source.GetType() != GetType())
            {
                throw new ArgumentException("A state replay requires a source of the same runtime type.", nameof(source));
            }
            __LS_ReplayStateCore(source, context);
        }

        private __Value_BelraLix_002eICommandTitle __LS_CreateStateCopyCore()
        {
            return new __Value_BelraLix_002eICommandTitle();
        }

        private void __LS_CopyStateCore(object source, StateCopyContext context)
        {
            var sourceValue = (__Value_BelraLix_002eICommandTitle)source;
            value = context.Copy(sourceValue.value);
        }

        private void __LS_ReplayStateCore(object source, StateCopyContext context)
        {
            var sourceValue = (__Value_BelraLix_002eICommandTitle)source;
            if (!context.TryReplay(value, sourceValue.value))
            {
                __LS_Set_value(context.Copy(sourceValue.value));
            }
        }

        private void __LS_FinishStateCopyCore()
        {
            __LS_InitializeOwnedStateCore();
            __LS_BindStateCollectionsCore();
        }
    }
}
