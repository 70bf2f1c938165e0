namespace BelraLix.GeneratedPropertyValues
{
    [System.Serializable]
    internal sealed class __Value_BelraLix_002eIFormatStyleSource : global::BelraLix.PropertyValue<global::BelraLix.IFormatStyleSource>, global::BelraLix.IStateOwnershipContainer, global::BelraLix.IStateMemberReplay, global::BelraLix.IStateLinkGraph, global::BelraLix.IStateCopyable
    {
        [global::UnityEngine.SerializeReference]
        [TypeSelector(new System.Type[] {  })]
        [global::BelraLix.StateField]
        [global::BelraLix.StateLink]
        private global::BelraLix.IFormatStyleSource value;
        
        [System.NonSerialized()]
        private global::BelraLix.IStateChangeSource __lsStateLinkSource_value;

        [System.NonSerialized()]
        private global::BelraLix.StateChangedHandler __lsStateLinkHandler_value;

        [System.NonSerialized()]
        private int __lsStateLinkRetainCount;

        [System.NonSerialized()]
        private bool __lsStateLinkTraversalActive;
        
        public override global::BelraLix.IFormatStyleSource Value
        {
            get
            {
                return value;
            }
            set
            {
                SetValueState(value);
            }
        }

        private void SetValueState(global::BelraLix.IFormatStyleSource candidate)
        {
            __LS_Set_value(candidate);
        }
        private void __LS_Set_value(global::BelraLix.IFormatStyleSource candidate)
        {
            if (((object)value == (object)candidate))
            {
                value = candidate;
                return;
            }
            global::BelraLix.IFormatStyleSource __lsOldValue = value;
            value = candidate;
            try
            {
                __LS_SetStateLink_value(__LS_StateLinksRetained);
                PublishStateChange(Members.Value);
            }
            catch (System.Exception __lsFirstException)
            {
                _ = value;
                value = __lsOldValue;
                try
                {
                    __LS_SetStateLink_value(__LS_StateLinksRetained);
                    PublishStateChange(Members.Value);
                }
                catch (System.Exception __lsRestoreException)
                {
                    throw new System.AggregateException("State transition failed and its rollback also failed.", new[] { __lsFirstException, __lsRestoreException });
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
        private void __LS_OnStateLink_value(global::BelraLix.IStateChangeSource source, in global::BelraLix.StateChange change)
        {
            PublishStateChange(source, change);
        }
        private void __LS_SetStateLink_value(bool retained)
        {
            var __lsNewSource = retained ? value as global::BelraLix.IStateChangeSource : null;
            if (((object)__lsStateLinkSource_value == (object)__lsNewSource))
            {
                return;
            }
            var __lsOldSource = __lsStateLinkSource_value;
            if (__lsOldSource is not null)
            {
                __lsOldSource.Changed -= __lsStateLinkHandler_value;
                if (__lsOldSource is global::BelraLix.IStateLinkGraph __lsOldGraph)
                {
                    __lsOldGraph.ReleaseStateLinks();
                }
            }
            __lsStateLinkSource_value = null;
            if (__lsNewSource is null)
            {
                return;
            }
            if (__lsNewSource is global::BelraLix.IStateLinkGraph __lsNewGraph)
            {
                __lsNewGraph.RetainStateLinks();
            }
            __lsStateLinkSource_value = __lsNewSource;
            __lsStateLinkHandler_value ??= __LS_OnStateLink_value;
            __lsNewSource.Changed += __lsStateLinkHandler_value;
        }
        private void __LS_SetStateLinksRetainedCore(bool retained)
        {
            __LS_SetStateLink_value(retained);
        }
        private int __LS_FindStateGraphTargetsCore(global::BelraLix.IStateLinkGraph sourceRoot, global::BelraLix.IStateChangeSource source, ref global::BelraLix.IStateMemberReplay target)
        {
            var found = 0;
            if (sourceRoot is __Value_BelraLix_002eIFormatStyleSource __lsSource)
            {
                var __lsSourceLinked = __lsSource.value as global::BelraLix.IStateChangeSource;
                var __lsCurrentLinked = value as global::BelraLix.IStateChangeSource;
                if (__lsSourceLinked is global::BelraLix.IStateLinkGraph __lsSourceGraph && __lsCurrentLinked is global::BelraLix.IStateLinkGraph __lsCurrentGraph)
                {
                    found += __lsCurrentGraph.FindStateGraphTargets(__lsSourceGraph, source, ref target);
                }
                else if (ReferenceEquals(__lsSourceLinked, source) && __lsSourceLinked is global::BelraLix.IStateMemberReplay __lsSourceReplay && __lsCurrentLinked is global::BelraLix.IStateMemberReplay __lsCurrentReplay)
                {
                    target = __lsCurrentReplay;
                    found++;
                }
            }
            return found;
        }

        private bool __LS_ReplayStateMemberCore(global::BelraLix.IStateMemberReplay source, global::BelraLix.StateMember member)
        {
            return false;
        }
        void global::BelraLix.IStateOwnershipContainer.VisitOwnedState(global::BelraLix.IStateOwnershipVisitor visitor)
        {
            __LS_VisitOwnedStateCore(visitor);
        }
        bool global::BelraLix.IStateMemberReplay.ReplayStateMember(global::BelraLix.IStateMemberReplay source, global::BelraLix.StateMember member)
        {
            if (source is null) throw new System.ArgumentNullException("source");
            if (!member.IsValid) throw new System.ArgumentException("A generated member token is required.", "member");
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

        void global::BelraLix.IStateLinkGraph.RetainStateLinks()
        {
            if (__lsStateLinkTraversalActive)
            {
                throw new System.InvalidOperationException("State link graphs must be acyclic and cannot be traversed reentrantly.");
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
            catch (System.Exception __lsFirstException)
            {
                try
                {
                    try
                    {
                        __LS_SetStateLinksRetainedCore(false);
                    }
                    catch (System.Exception __lsRestoreException)
                    {
                        throw new System.AggregateException("State link retention failed and its rollback also failed.", new[] { __lsFirstException, __lsRestoreException });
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
                throw new System.InvalidOperationException("State link graphs must be acyclic and cannot be traversed reentrantly.");
            }
            if (__lsStateLinkRetainCount == 0)
            {
                throw new System.InvalidOperationException("State links cannot be released without a matching retain.");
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

        int global::BelraLix.IStateLinkGraph.FindStateGraphTargets(global::BelraLix.IStateLinkGraph sourceRoot, global::BelraLix.IStateChangeSource source, ref global::BelraLix.IStateMemberReplay target)
        {
            if (__lsStateLinkTraversalActive)
            {
                throw new System.InvalidOperationException("State link graphs must be acyclic and cannot be traversed reentrantly.");
            }
            __lsStateLinkTraversalActive = true;
            try
            {
                var found = 0;
                if (sourceRoot is __Value_BelraLix_002eIFormatStyleSource __lsSelf && ReferenceEquals(__lsSelf, source))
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
        object global::BelraLix.IStateCopyable.CreateStateCopy(global::BelraLix.StateCopyContext context)
        {
            if (context is null) throw new System.ArgumentNullException("context");
            var __lsCopy = __LS_CreateStateCopyCore();
            if (__lsCopy is not null && __lsCopy.GetType() == GetType())
            {
                context.Register(this, __lsCopy);
                __lsCopy.__LS_CopyStateCore(this, context);
            }
            else
            {
                __lsCopy = (__Value_BelraLix_002eIFormatStyleSource)global::BelraLix.StateCopy.CopyByReflection(this, context);
            }
            __lsCopy.__LS_FinishStateCopyCore();
            return __lsCopy;
        }
        void global::BelraLix.IStateCopyable.CopyStateFrom(object source, global::BelraLix.StateCopyContext context)
        {
            if (source is null) throw new System.ArgumentNullException("source");
            if (context is null) throw new System.ArgumentNullException("context");
            if (source.GetType() != GetType()) throw new System.ArgumentException("A state replay requires a source of the same runtime type.", "source");
            __LS_ReplayStateCore(source, context);
        }
        private __Value_BelraLix_002eIFormatStyleSource __LS_CreateStateCopyCore()
        {
            return new __Value_BelraLix_002eIFormatStyleSource();
        }

        private void __LS_CopyStateCore(object source, global::BelraLix.StateCopyContext context)
        {
            var __lsSource = (__Value_BelraLix_002eIFormatStyleSource)source;
            value = context.Copy<global::BelraLix.IFormatStyleSource>(__lsSource.value);
        }

        private void __LS_ReplayStateCore(object source, global::BelraLix.StateCopyContext context)
        {
            var __lsSource = (__Value_BelraLix_002eIFormatStyleSource)source;
            if (!context.TryReplay<global::BelraLix.IFormatStyleSource>(value, __lsSource.value))
            {
                __LS_Set_value(context.Copy<global::BelraLix.IFormatStyleSource>(__lsSource.value));
            }
        }

        private void __LS_FinishStateCopyCore()
        {
            __LS_InitializeOwnedStateCore();
            __LS_BindStateCollectionsCore();
        }
    
        public static readonly global::BelraLix.PropertyValueAdapter<global::BelraLix.IFormatStyleSource> Adapter = global::BelraLix.PropertyValueAdapters.Define<global::BelraLix.IFormatStyleSource>(static value => new __Value_BelraLix_002eIFormatStyleSource { Value = value });
        public static class Members
        {
        public static readonly global::BelraLix.StateMember Value = global::BelraLix.StateMember.Create<__Value_BelraLix_002eIFormatStyleSource>(1);
        }
    }
}
namespace BelraLix.GeneratedPropertyValues
{
    [System.Serializable]
    internal sealed class __Value_BelraLix_002eIMagnifier : global::BelraLix.PropertyValue<global::BelraLix.IMagnifier>, global::BelraLix.IStateOwnershipContainer, global::BelraLix.IStateMemberReplay, global::BelraLix.IStateLinkGraph, global::BelraLix.IStateCopyable
    {
        [global::UnityEngine.SerializeReference]
        [TypeSelector(new System.Type[] {  })]
        [global::BelraLix.StateField]
        [global::BelraLix.StateLink]
        private global::BelraLix.IMagnifier value;
        
        [System.NonSerialized()]
        private global::BelraLix.IStateChangeSource __lsStateLinkSource_value;

        [System.NonSerialized()]
        private global::BelraLix.StateChangedHandler __lsStateLinkHandler_value;

        [System.NonSerialized()]
        private int __lsStateLinkRetainCount;

        [System.NonSerialized()]
        private bool __lsStateLinkTraversalActive;
        
        public override global::BelraLix.IMagnifier Value
        {
            get
            {
                return value;
            }
            set
            {
                SetValueState(value);
            }
        }

        private void SetValueState(global::BelraLix.IMagnifier candidate)
        {
            __LS_Set_value(candidate);
        }
        private void __LS_Set_value(global::BelraLix.IMagnifier candidate)
        {
            if (((object)value == (object)candidate))
            {
                value = candidate;
                return;
            }
            global::BelraLix.IMagnifier __lsOldValue = value;
            value = candidate;
            try
            {
                __LS_SetStateLink_value(__LS_StateLinksRetained);
                PublishStateChange(Members.Value);
            }
            catch (System.Exception __lsFirstException)
            {
                _ = value;
                value = __lsOldValue;
                try
                {
                    __LS_SetStateLink_value(__LS_StateLinksRetained);
                    PublishStateChange(Members.Value);
                }
                catch (System.Exception __lsRestoreException)
                {
                    throw new System.AggregateException("State transition failed and its rollback also failed.", new[] { __lsFirstException, __lsRestoreException });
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
        private void __LS_OnStateLink_value(global::BelraLix.IStateChangeSource source, in global::BelraLix.StateChange change)
        {
            PublishStateChange(source, change);
        }
        private void __LS_SetStateLink_value(bool retained)
        {
            var __lsNewSource = retained ? value as global::BelraLix.IStateChangeSource : null;
            if (((object)__lsStateLinkSource_value == (object)__lsNewSource))
            {
                return;
            }
            var __lsOldSource = __lsStateLinkSource_value;
            if (__lsOldSource is not null)
            {
                __lsOldSource.Changed -= __lsStateLinkHandler_value;
                if (__lsOldSource is global::BelraLix.IStateLinkGraph __lsOldGraph)
                {
                    __lsOldGraph.ReleaseStateLinks();
                }
            }
            __lsStateLinkSource_value = null;
            if (__lsNewSource is null)
            {
                return;
            }
            if (__lsNewSource is global::BelraLix.IStateLinkGraph __lsNewGraph)
            {
                __lsNewGraph.RetainStateLinks();
            }
            __lsStateLinkSource_value = __lsNewSource;
            __lsStateLinkHandler_value ??= __LS_OnStateLink_value;
            __lsNewSource.Changed += __lsStateLinkHandler_value;
        }
        private void __LS_SetStateLinksRetainedCore(bool retained)
        {
            __LS_SetStateLink_value(retained);
        }
        private int __LS_FindStateGraphTargetsCore(global::BelraLix.IStateLinkGraph sourceRoot, global::BelraLix.IStateChangeSource source, ref global::BelraLix.IStateMemberReplay target)
        {
            var found = 0;
            if (sourceRoot is __Value_BelraLix_002eIMagnifier __lsSource)
            {
                var __lsSourceLinked = __lsSource.value as global::BelraLix.IStateChangeSource;
                var __lsCurrentLinked = value as global::BelraLix.IStateChangeSource;
                if (__lsSourceLinked is global::BelraLix.IStateLinkGraph __lsSourceGraph && __lsCurrentLinked is global::BelraLix.IStateLinkGraph __lsCurrentGraph)
                {
                    found += __lsCurrentGraph.FindStateGraphTargets(__lsSourceGraph, source, ref target);
                }
                else if (ReferenceEquals(__lsSourceLinked, source) && __lsSourceLinked is global::BelraLix.IStateMemberReplay __lsSourceReplay && __lsCurrentLinked is global::BelraLix.IStateMemberReplay __lsCurrentReplay)
                {
                    target = __lsCurrentReplay;
                    found++;
                }
            }
            return found;
        }

        private bool __LS_ReplayStateMemberCore(global::BelraLix.IStateMemberReplay source, global::BelraLix.StateMember member)
        {
            return false;
        }
        void global::BelraLix.IStateOwnershipContainer.VisitOwnedState(global::BelraLix.IStateOwnershipVisitor visitor)
        {
            __LS_VisitOwnedStateCore(visitor);
        }
        bool global::BelraLix.IStateMemberReplay.ReplayStateMember(global::BelraLix.IStateMemberReplay source, global::BelraLix.StateMember member)
        {
            if (source is null) throw new System.ArgumentNullException("source");
            if (!member.IsValid) throw new System.ArgumentException("A generated member token is required.", "member");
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

        void global::BelraLix.IStateLinkGraph.RetainStateLinks()
        {
            if (__lsStateLinkTraversalActive)
            {
                throw new System.InvalidOperationException("State link graphs must be acyclic and cannot be traversed reentrantly.");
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
            catch (System.Exception __lsFirstException)
            {
                try
                {
                    try
                    {
                        __LS_SetStateLinksRetainedCore(false);
                    }
                    catch (System.Exception __lsRestoreException)
                    {
                        throw new System.AggregateException("State link retention failed and its rollback also failed.", new[] { __lsFirstException, __lsRestoreException });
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
                throw new System.InvalidOperationException("State link graphs must be acyclic and cannot be traversed reentrantly.");
            }
            if (__lsStateLinkRetainCount == 0)
            {
                throw new System.InvalidOperationException("State links cannot be released without a matching retain.");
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

        int global::BelraLix.IStateLinkGraph.FindStateGraphTargets(global::BelraLix.IStateLinkGraph sourceRoot, global::BelraLix.IStateChangeSource source, ref global::BelraLix.IStateMemberReplay target)
        {
            if (__lsStateLinkTraversalActive)
            {
                throw new System.InvalidOperationException("State link graphs must be acyclic and cannot be traversed reentrantly.");
            }
            __lsStateLinkTraversalActive = true;
            try
            {
                var found = 0;
                if (sourceRoot is __Value_BelraLix_002eIMagnifier __lsSelf && ReferenceEquals(__lsSelf, source))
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
        object global::BelraLix.IStateCopyable.CreateStateCopy(global::BelraLix.StateCopyContext context)
        {
            if (context is null) throw new System.ArgumentNullException("context");
            var __lsCopy = __LS_CreateStateCopyCore();
            if (__lsCopy is not null && __lsCopy.GetType() == GetType())
            {
                context.Register(this, __lsCopy);
                __lsCopy.__LS_CopyStateCore(this, context);
            }
            else
            {
                __lsCopy = (__Value_BelraLix_002eIMagnifier)global::BelraLix.StateCopy.CopyByReflection(this, context);
            }
            __lsCopy.__LS_FinishStateCopyCore();
            return __lsCopy;
        }
        void global::BelraLix.IStateCopyable.CopyStateFrom(object source, global::BelraLix.StateCopyContext context)
        {
            if (source is null) throw new System.ArgumentNullException("source");
            if (context is null) throw new System.ArgumentNullException("context");
            if (source.GetType() != GetType()) throw new System.ArgumentException("A state replay requires a source of the same runtime type.", "source");
            __LS_ReplayStateCore(source, context);
        }
        private __Value_BelraLix_002eIMagnifier __LS_CreateStateCopyCore()
        {
            return new __Value_BelraLix_002eIMagnifier();
        }

        private void __LS_CopyStateCore(object source, global::BelraLix.StateCopyContext context)
        {
            var __lsSource = (__Value_BelraLix_002eIMagnifier)source;
            value = context.Copy<global::BelraLix.IMagnifier>(__lsSource.value);
        }

        private void __LS_ReplayStateCore(object source, global::BelraLix.StateCopyContext context)
        {
            var __lsSource = (__Value_BelraLix_002eIMagnifier)source;
            if (!context.TryReplay<global::BelraLix.IMagnifier>(value, __lsSource.value))
            {
                __LS_Set_value(context.Copy<global::BelraLix.IMagnifier>(__lsSource.value));
            }
        }

        private void __LS_FinishStateCopyCore()
        {
            __LS_InitializeOwnedStateCore();
            __LS_BindStateCollectionsCore();
        }
    
        public static readonly global::BelraLix.PropertyValueAdapter<global::BelraLix.IMagnifier> Adapter = global::BelraLix.PropertyValueAdapters.Define<global::BelraLix.IMagnifier>(static value => new __Value_BelraLix_002eIMagnifier { Value = value });
        public static class Members
        {
        public static readonly global::BelraLix.StateMember Value = global::BelraLix.StateMember.Create<__Value_BelraLix_002eIMagnifier>(1);
        }
    }
}
namespace BelraLix.GeneratedPropertyValues
{
    [System.Serializable]
    internal sealed class __Value_BelraLix_002eIMarkupSelector : global::BelraLix.PropertyValue<global::BelraLix.IMarkupSelector>, global::BelraLix.IStateOwnershipContainer, global::BelraLix.IStateMemberReplay, global::BelraLix.IStateLinkGraph, global::BelraLix.IStateCopyable
    {
        [global::UnityEngine.SerializeReference]
        [TypeSelector(new System.Type[] {  })]
        [global::BelraLix.StateField]
        [global::BelraLix.StateLink]
        private global::BelraLix.IMarkupSelector value;
        
        [System.NonSerialized()]
        private global::BelraLix.IStateChangeSource __lsStateLinkSource_value;

        [System.NonSerialized()]
        private global::BelraLix.StateChangedHandler __lsStateLinkHandler_value;

        [System.NonSerialized()]
        private int __lsStateLinkRetainCount;

        [System.NonSerialized()]
        private bool __lsStateLinkTraversalActive;
        
        public override global::BelraLix.IMarkupSelector Value
        {
            get
            {
                return value;
            }
            set
            {
                SetValueState(value);
            }
        }

        private void SetValueState(global::BelraLix.IMarkupSelector candidate)
        {
            __LS_Set_value(candidate);
        }
        private void __LS_Set_value(global::BelraLix.IMarkupSelector candidate)
        {
            if (((object)value == (object)candidate))
            {
                value = candidate;
                return;
            }
            global::BelraLix.IMarkupSelector __lsOldValue = value;
            value = candidate;
            try
            {
                __LS_SetStateLink_value(__LS_StateLinksRetained);
                PublishStateChange(Members.Value);
            }
            catch (System.Exception __lsFirstException)
            {
                _ = value;
                value = __lsOldValue;
                try
                {
                    __LS_SetStateLink_value(__LS_StateLinksRetained);
                    PublishStateChange(Members.Value);
                }
                catch (System.Exception __lsRestoreException)
                {
                    throw new System.AggregateException("State transition failed and its rollback also failed.", new[] { __lsFirstException, __lsRestoreException });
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
        private void __LS_OnStateLink_value(global::BelraLix.IStateChangeSource source, in global::BelraLix.StateChange change)
        {
            PublishStateChange(source, change);
        }
        private void __LS_SetStateLink_value(bool retained)
        {
            var __lsNewSource = retained ? value as global::BelraLix.IStateChangeSource : null;
            if (((object)__lsStateLinkSource_value == (object)__lsNewSource))
            {
                return;
            }
            var __lsOldSource = __lsStateLinkSource_value;
            if (__lsOldSource is not null)
            {
                __lsOldSource.Changed -= __lsStateLinkHandler_value;
                if (__lsOldSource is global::BelraLix.IStateLinkGraph __lsOldGraph)
                {
                    __lsOldGraph.ReleaseStateLinks();
                }
            }
            __lsStateLinkSource_value = null;
            if (__lsNewSource is null)
            {
                return;
            }
            if (__lsNewSource is global::BelraLix.IStateLinkGraph __lsNewGraph)
            {
                __lsNewGraph.RetainStateLinks();
            }
            __lsStateLinkSource_value = __lsNewSource;
            __lsStateLinkHandler_value ??= __LS_OnStateLink_value;
            __lsNewSource.Changed += __lsStateLinkHandler_value;
        }
        private void __LS_SetStateLinksRetainedCore(bool retained)
        {
            __LS_SetStateLink_value(retained);
        }
        private int __LS_FindStateGraphTargetsCore(global::BelraLix.IStateLinkGraph sourceRoot, global::BelraLix.IStateChangeSource source, ref global::BelraLix.IStateMemberReplay target)
        {
            var found = 0;
            if (sourceRoot is __Value_BelraLix_002eIMarkupSelector __lsSource)
            {
                var __lsSourceLinked = __lsSource.value as global::BelraLix.IStateChangeSource;
                var __lsCurrentLinked = value as global::BelraLix.IStateChangeSource;
                if (__lsSourceLinked is global::BelraLix.IStateLinkGraph __lsSourceGraph && __lsCurrentLinked is global::BelraLix.IStateLinkGraph __lsCurrentGraph)
                {
                    found += __lsCurrentGraph.FindStateGraphTargets(__lsSourceGraph, source, ref target);
                }
                else if (ReferenceEquals(__lsSourceLinked, source) && __lsSourceLinked is global::BelraLix.IStateMemberReplay __lsSourceReplay && __lsCurrentLinked is global::BelraLix.IStateMemberReplay __lsCurrentReplay)
                {
                    target = __lsCurrentReplay;
                    found++;
                }
            }
            return found;
        }

        private bool __LS_ReplayStateMemberCore(global::BelraLix.IStateMemberReplay source, global::BelraLix.StateMember member)
        {
            return false;
        }
        void global::BelraLix.IStateOwnershipContainer.VisitOwnedState(global::BelraLix.IStateOwnershipVisitor visitor)
        {
            __LS_VisitOwnedStateCore(visitor);
        }
        bool global::BelraLix.IStateMemberReplay.ReplayStateMember(global::BelraLix.IStateMemberReplay source, global::BelraLix.StateMember member)
        {
            if (source is null) throw new System.ArgumentNullException("source");
            if (!member.IsValid) throw new System.ArgumentException("A generated member token is required.", "member");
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

        void global::BelraLix.IStateLinkGraph.RetainStateLinks()
        {
            if (__lsStateLinkTraversalActive)
            {
                throw new System.InvalidOperationException("State link graphs must be acyclic and cannot be traversed reentrantly.");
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
            catch (System.Exception __lsFirstException)
            {
                try
                {
                    try
                    {
                        __LS_SetStateLinksRetainedCore(false);
                    }
                    catch (System.Exception __lsRestoreException)
                    {
                        throw new System.AggregateException("State link retention failed and its rollback also failed.", new[] { __lsFirstException, __lsRestoreException });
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
                throw new System.InvalidOperationException("State link graphs must be acyclic and cannot be traversed reentrantly.");
            }
            if (__lsStateLinkRetainCount == 0)
            {
                throw new System.InvalidOperationException("State links cannot be released without a matching retain.");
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

        int global::BelraLix.IStateLinkGraph.FindStateGraphTargets(global::BelraLix.IStateLinkGraph sourceRoot, global::BelraLix.IStateChangeSource source, ref global::BelraLix.IStateMemberReplay target)
        {
            if (__lsStateLinkTraversalActive)
            {
                throw new System.InvalidOperationException("State link graphs must be acyclic and cannot be traversed reentrantly.");
            }
            __lsStateLinkTraversalActive = true;
            try
            {
                var found = 0;
                if (sourceRoot is __Value_BelraLix_002eIMarkupSelector __lsSelf && ReferenceEquals(__lsSelf, source))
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
        object global::BelraLix.IStateCopyable.CreateStateCopy(global::BelraLix.StateCopyContext context)
        {
            if (context is null) throw new System.ArgumentNullException("context");
            var __lsCopy = __LS_CreateStateCopyCore();
            if (__lsCopy is not null && __lsCopy.GetType() == GetType())
            {
                context.Register(this, __lsCopy);
                __lsCopy.__LS_CopyStateCore(this, context);
            }
            else
            {
                __lsCopy = (__Value_BelraLix_002eIMarkupSelector)global::BelraLix.StateCopy.CopyByReflection(this, context);
            }
            __lsCopy.__LS_FinishStateCopyCore();
            return __lsCopy;
        }
        void global::BelraLix.IStateCopyable.CopyStateFrom(object source, global::BelraLix.StateCopyContext context)
        {
            if (source is null) throw new System.ArgumentNullException("source");
            if (context is null) throw new System.ArgumentNullException("context");
            if (source.GetType() != GetType()) throw new System.ArgumentException("A state replay requires a source of the same runtime type.", "source");
            __LS_ReplayStateCore(source, context);
        }
        private __Value_BelraLix_002eIMarkupSelector __LS_CreateStateCopyCore()
        {
            return new __Value_BelraLix_002eIMarkupSelector();
        }

        private void __LS_CopyStateCore(object source, global::BelraLix.StateCopyContext context)
        {
            var __lsSource = (__Value_BelraLix_002eIMarkupSelector)source;
            value = context.Copy<global::BelraLix.IMarkupSelector>(__lsSource.value);
        }

        private void __LS_ReplayStateCore(object source, global::BelraLix.StateCopyContext context)
        {
            var __lsSource = (__Value_BelraLix_002eIMarkupSelector)source;
            if (!context.TryReplay<global::BelraLix.IMarkupSelector>(value, __lsSource.value))
            {
                __LS_Set_value(context.Copy<global::BelraLix.IMarkupSelector>(__lsSource.value));
            }
        }

        private void __LS_FinishStateCopyCore()
        {
            __LS_InitializeOwnedStateCore();
            __LS_BindStateCollectionsCore();
        }
    
        public static readonly global::BelraLix.PropertyValueAdapter<global::BelraLix.IMarkupSelector> Adapter = global::BelraLix.PropertyValueAdapters.Define<global::BelraLix.IMarkupSelector>(static value => new __Value_BelraLix_002eIMarkupSelector { Value = value });
        public static class Members
        {
        public static readonly global::BelraLix.StateMember Value = global::BelraLix.StateMember.Create<__Value_BelraLix_002eIMarkupSelector>(1);
        }
    }
}
