#pragma warning disable LSCG0013
using System;
using System.CodeDom.Compiler;
using BelraLix;

namespace BelraLix.GeneratedPropertyValues
{
    [System.Serializable]
    internal sealed class __Value_UnityEngine_002eAnimationCurve : global::BelraLix.PropertyValue<global::UnityEngine.AnimationCurve>, global::BelraLix.IStateOwnershipContainer, global::BelraLix.IStateMemberReplay, global::BelraLix.IStateLinkGraph, global::BelraLix.IStateCopyable
    {
        public static readonly global::BelraLix.PropertyValueAdapter<global::UnityEngine.AnimationCurve> Adapter = global::BelraLix.PropertyValueAdapters.Define<global::UnityEngine.AnimationCurve>(static value => new __Value_UnityEngine_002eAnimationCurve { Value = value });
    
        [UnityEngine.SerializeReference]
        [global::BelraLix.TypeSelector]
        [global::BelraLix.StateField]
        [global::BelraLix.StateLink]
        global::UnityEngine.AnimationCurve value;
        [global::System.NonSerialized]
        private global::BelraLix.IStateChangeSource __lsStateLinkSource_value;
        [global::System.NonSerialized]
        private global::BelraLix.StateChangedHandler __lsStateLinkHandler_value;
        [global::System.NonSerialized]
        private int __lsStateLinkRetainCount;
        [global::System.NonSerialized]
        private bool __lsStateLinkTraversalActive;

        public static class Members
        {
            public static readonly global::BelraLix.StateMember Value = global::BelraLix.StateMember.Create<__Value_UnityEngine_002eAnimationCurve>((ushort)1);
        }


        /// <summary>Gets or sets the live value of this PropertyValue.</summary>
        public override global::UnityEngine.AnimationCurve Value { get => value; set => SetValueState(value); }

        /// <summary>Applies the validated state of the Value property.</summary>
        private void SetValueState(global::UnityEngine.AnimationCurve candidate)
        {
            __LS_Set_value(candidate);
        }

        /// <summary>Applies the validated state of the value field.</summary>
        private void __LS_Set_value(global::UnityEngine.AnimationCurve candidate)
        {
            if (value == candidate)
            {
                value = candidate;
                return;
            }
            var previous = value;
            value = candidate;
            try
            {
                __LS_SetStateLink_value(__LS_StateLinksRetained);
                PublishStateChange(Members.Value);
            }
            catch (global::System.Exception rethrow)
            {
                _ = value;
                value = previous;
                try
                {
                    __LS_SetStateLink_value(__LS_StateLinksRetained);
                    PublishStateChange(Members.Value);
                }
                catch (global::System.Exception error)
                {
                    throw new global::System.AggregateException("State transition failed and its rollback also failed.", rethrow, error);
                }
                throw;
            }
        }

        /// <summary>Initializes the generated state core of this class.</summary>
        private void __LS_InitializeOwnedStateCore()
        {
            global::BelraLix.StateOwnership.Initialize(this);
        }

        /// <summary>Visits the generated state core of this class.</summary>
        private void __LS_VisitOwnedStateCore(global::BelraLix.IStateOwnershipVisitor visitor)
        {
        }

        private void __LS_BindStateCollectionsCore()
        {
        }

        private void __LS_ValidateDeserializedStateCore()
        {
        }

        private void __LS_OnStateLink_value(global::BelraLix.IStateChangeSource source, in global::BelraLix.StateChange change)
        {
            PublishStateChange(source, change);
        }

        private void __LS_SetStateLink_value(bool retained)
        {
            global::BelraLix.IStateChangeSource next = retained ? value as global::BelraLix.IStateChangeSource : null;
            if (__lsStateLinkSource_value == next)
            {
                return;
            }

            global::BelraLix.IStateChangeSource previous = __lsStateLinkSource_value;
            if (previous != null)
            {
                previous.Changed -= __lsStateLinkHandler_value;
                if (previous is global::BelraLix.IStateLinkGraph previousLink)
                {
                    previousLink.ReleaseStateLinks();
                }
            }

            __lsStateLinkSource_value = null;
            if (next == null)
            {
                return;
            }

            if (next is global::BelraLix.IStateLinkGraph retainedLink)
            {
                retainedLink.RetainStateLinks();
            }
            __lsStateLinkSource_value = next;
            if (__lsStateLinkHandler_value == null)
            {
                __lsStateLinkHandler_value = __LS_OnStateLink_value;
            }
            next.Changed += __lsStateLinkHandler_value;
        }

        private void __LS_SetStateLinksRetainedCore(bool retained)
        {
            __LS_SetStateLink_value(retained);
        }

        int global::BelraLix.IStateLinkGraph.FindStateGraphTargets(global::BelraLix.IStateLinkGraph sourceRoot, global::BelraLix.IStateChangeSource source, ref global::BelraLix.IStateMemberReplay target)
        {
            if (__lsStateLinkTraversalActive)
            {
                throw new global::System.InvalidOperationException("State link graphs must be acyclic and cannot be traversed reentrantly.");
            }

            __lsStateLinkTraversalActive = true;
            try
            {
                int count = 0;
                if (sourceRoot is __Value_UnityEngine_002eAnimationCurve typedRoot && ReferenceEquals(typedRoot, source))
                {
                    if (typedRoot is not null)
                    {
                        target = this;
                        count = 1;
                    }
                }
                return count + __LS_FindStateGraphTargetsCore(sourceRoot, source, ref target);
            }
            finally
            {
                __lsStateLinkTraversalActive = false;
            }
        }

        private int __LS_FindStateGraphTargetsCore(global::BelraLix.IStateLinkGraph sourceRoot, global::BelraLix.IStateChangeSource source, ref global::BelraLix.IStateMemberReplay target)
        {
            int count = 0;
            if (sourceRoot is __Value_UnityEngine_002eAnimationCurve typedSourceRoot)
            {
                global::BelraLix.IStateChangeSource sourceValue = typedSourceRoot.value as global::BelraLix.IStateChangeSource;
                global::BelraLix.IStateChangeSource localValue = value as global::BelraLix.IStateChangeSource;
                if (sourceValue is global::BelraLix.IStateLinkGraph sourceGraph && localValue is global::BelraLix.IStateLinkGraph localGraph)
                {
                    count += localGraph.FindStateGraphTargets(sourceGraph, source, ref target);
                }
                else if (ReferenceEquals(sourceValue, source) && sourceValue is global::BelraLix.IStateMemberReplay && localValue is global::BelraLix.IStateMemberReplay replayTarget)
                {
                    target = replayTarget;
                    count = 1;
                }
            }
            return count;
        }

        private bool __LS_ReplayStateMemberCore(global::BelraLix.IStateMemberReplay source, global::BelraLix.StateMember member)
        {
            return false;
        }

        bool global::BelraLix.IStateMemberReplay.ReplayStateMember(global::BelraLix.IStateMemberReplay source, global::BelraLix.StateMember member)
        {
            if (source is null)
            {
                throw new global::System.ArgumentNullException(nameof(source));
            }
            if (!member.IsValid)
            {
                throw new global::System.ArgumentException("A generated member token is required.", nameof(member));
            }
            return __LS_ReplayStateMemberCore(source, member);
        }

        void global::BelraLix.IStateOwnershipContainer.VisitOwnedState(global::BelraLix.IStateOwnershipVisitor visitor)
        {
            __LS_VisitOwnedStateCore(visitor);
        }

        /// <summary>Captures deserialized state after Unity publishes every serialized field.</summary>
        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        private void CaptureStateAfterDeserialize()
        {
            __LS_ValidateDeserializedStateCore();
            __LS_InitializeOwnedStateCore();
            __LS_BindStateCollectionsCore();
        }

        private bool __LS_StateLinksRetained => __lsStateLinkRetainCount != 0;

        void global::BelraLix.IStateLinkGraph.RetainStateLinks()
        {
            if (__lsStateLinkTraversalActive)
            {
                throw new global::System.InvalidOperationException("State link graphs must be acyclic and cannot be traversed reentrantly.");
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
            catch (global::System.Exception rethrow)
            {
                try
                {
                    __LS_SetStateLinksRetainedCore(false);
                }
                catch (global::System.Exception error)
                {
                    throw new global::System.AggregateException("State link retention failed and its rollback also failed.", rethrow, error);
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
                throw new global::System.InvalidOperationException("State link graphs must be acyclic and cannot be traversed reentrantly.");
            }
            if (__lsStateLinkRetainCount == 0)
            {
                throw new global::System.InvalidOperationException("State links cannot be released without a matching retain.");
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

        object global::BelraLix.IStateCopyable.CreateStateCopy(global::BelraLix.StateCopyContext context)
        {
            if (context is null)
            {
                throw new global::System.ArgumentNullException(nameof(context));
            }
            var copy = __LS_CreateStateCopyCore();
            if (copy is not null && copy.GetType() == GetType())
            {
                context.Register(this, copy);
                copy.__LS_CopyStateCore(this, context);
            }
            else
            {
                copy = (__Value_UnityEngine_002eAnimationCurve)global::BelraLix.StateCopy.CopyByReflection(this, context);
            }
            copy.__LS_FinishStateCopyCore();
            return copy;
        }

        void global::BelraLix.IStateCopyable.CopyStateFrom(object source, global::BelraLix.StateCopyContext context)
        {
            if (source is null)
            {
                throw new global::System.ArgumentNullException(nameof(source));
            }
            if (context is null)
            {
                throw new global::System.ArgumentNullException(nameof(context));
            }
            if (source.GetType() != GetType())
            {
                throw new global::System.ArgumentException("A state replay requires a source of the same runtime type.", nameof(source));
            }
            __LS_ReplayStateCore(source, context);
        }

        private __Value_UnityEngine_002eAnimationCurve __LS_CreateStateCopyCore()
        {
            return new __Value_UnityEngine_002eAnimationCurve();
        }

        /// <summary>Copies the state fields of this generated state type from another instance.</summary>
        private void __LS_CopyStateCore(object source, global::BelraLix.StateCopyContext context)
        {
            var typedSource = (__Value_UnityEngine_002eAnimationCurve)source;
            value = context.Copy(typedSource.value);
        }

        /// <summary>Replays the state fields of this generated state type onto an existing copy.</summary>
        private void __LS_ReplayStateCore(object source, global::BelraLix.StateCopyContext context)
        {
            var typedSource = (__Value_UnityEngine_002eAnimationCurve)source;
            if (!context.TryReplay(value, typedSource.value))
            {
                __LS_Set_value(context.Copy(typedSource.value));
            }
        }

        private void __LS_FinishStateCopyCore()
        {
            __LS_InitializeOwnedStateCore();
            __LS_BindStateCollectionsCore();
        }
    }
}
#pragma warning restore LSCG0013
