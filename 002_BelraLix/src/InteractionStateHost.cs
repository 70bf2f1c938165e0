using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace BelraLix
{
    [ExecuteAlways]
    [DisallowMultipleComponent]
    [AddComponentMenu("BelraLix/Core/InteractionStateHost")]
    public class InteractionStateHost : MonoBehaviour, IInteractionStateHost, IStateOwnershipContainer, IStateMemberReplay, IStateAccessSource, IPropertySource
    {
        [StateProperty(nameof(ApplyAvailabilityChange)), SerializeField, Tooltip("Whether the host holds the Disabled state; an Interactable also refuses the pointer, focus and keys.")]
        private bool disabled;

        [StateList(nameof(ApplySourcesChange), Owned = true, AllowNullItems = false), SerializeReference, Tooltip("What decides which states the host holds, in the order they run."), TypeSelector]
        private InteractionStateSource[] sources;


        [NonSerialized] private readonly List<InteractionStateSource> bound = new List<InteractionStateSource>();
        [NonSerialized] private InteractionStateSet states;
        [NonSerialized] private bool groupsAllow = true;
        [NonSerialized] private InteractionStateRun run;
        [NonSerialized] private TickHandle poll;
        [NonSerialized] private Action pollCallback;

        public InteractionStateHost() : this( new HostStateSource() ) { }

        /// <param name="defaults">The sources the host starts with.</param>
        protected InteractionStateHost( params InteractionStateSource[] defaults )
        {
            sources = defaults;
        }

        public event Action<InteractionStateSet> StatesChanged;

        public InteractionStateSet States => states;

        GameObject IInteractionStateHost.HostObject => gameObject;

        /// <summary>Re-decides the states.</summary>
        public void InvalidateStates()
        {
            Resolve();
        }

        protected bool Available => !disabled && groupsAllow;

        public ManualStateSource FindManualSource( string state )
        {
            for (int i = 0; i < sources.Length; i++)
            {
                if (sources[i] is ManualStateSource manual && string.Equals(manual.State, state, StringComparison.Ordinal)) return manual;
            }
            return null;
        }

        protected virtual void OnEnable()
        {
            groupsAllow = GroupsAllow();
            BindSources();
            Resolve();

            var buffer = followerLists.Count > 0 ? followerLists.Pop() : new List<IStateHostFollower>();
            GetComponentsInChildren(buffer);
            for (int i = 0; i < buffer.Count; i++) buffer[i].OnStateHostEnabled(this);
            buffer.Clear();
            followerLists.Push(buffer);
        }

        protected virtual void OnDisable()
        {
            for (int i = 0; i < bound.Count; i++) bound[i].Bind(null);
            bound.Clear();
            CoreLoop.Updating.Toggle(ref poll, pollCallback, false);

            if (states.IsEmpty) return;
            states = InteractionStateSet.Empty;
            StatesChanged?.Invoke(states);
        }

        protected virtual void OnCanvasGroupChanged()
        {
            RecheckGroups();
        }

        protected virtual void OnTransformParentChanged()
        {
            RecheckGroups();
        }

        protected virtual InteractionSignals Signals()
        {
            return new InteractionSignals(pointerInside: false, pointerDown: false, chosen: false, focused: false,
                focusFromKey: false, interactable: Available, touch: false);
        }

        /// <summary>Runs the state when something that does not move the signals moves the availability.</summary>
        protected virtual void ApplyAvailabilityChange()
        {
            Resolve();
        }

        protected void Resolve()
        {
            if (!isActiveAndEnabled || !run.TryRun(bound, Signals(), out InteractionStateSet next)
                || next.Equals(states)) return;

            states = next;
            StatesChanged?.Invoke(states);
        }

        private void ApplySourcesChange()
        {
            if (!isActiveAndEnabled) return;
            BindSources();
            Resolve();
        }

        private void RecheckGroups()
        {
            bool allow = GroupsAllow();
            if (allow == groupsAllow) return;

            groupsAllow = allow;
            ApplyAvailabilityChange();
        }

        private void BindSources()
        {
            for (int i = 0; i < bound.Count; i++)
            {
                if (!Lists(bound[i])) bound[i].Bind(null);
            }
            bound.Clear();

            bool polls = false;
            for (int i = 0; i < sources.Length; i++)
            {
                InteractionStateSource source = sources[i];
                if (source == null) continue;
                source.Bind(this);
                bound.Add(source);
                if (source.Polls) polls = true;
            }

            CoreLoop.Updating.Toggle(ref poll, pollCallback ??= Resolve, polls);
        }

        private bool Lists( InteractionStateSource source )
        {
            for (int i = 0; i < sources.Length; i++)
            {
                if (sources[i] == source) return true;
            }
            return false;
        }

        private bool GroupsAllow()
        {
            for (Transform node = transform; node != null; node = node.parent)
            {
                node.GetComponents(groups);
                for (int i = 0; i < groups.Count; i++)
                {
                    CanvasGroup group = groups[i];
                    if (!group.enabled) continue;
                    if (!group.interactable) { groups.Clear(); return false; }
                    if (group.ignoreParentGroups) { groups.Clear(); return true; }
                }
            }
            groups.Clear();
            return true;
        }

        [GeneratedCodeAttribute("BelraLix.StateCodeGen", "1.0")]
        public bool Disabled
        {
            get => disabled;
            set => __LS_Set_disabled(value);
        }

        StateAccessor[] IStateAccessSource.StateAccessors => StateAccess.All;

        StateAccessor[] IStateAccessSource.MarkedStateAccessors => StateAccessors.None;

        IPropertyReader[] IPropertySource.PropertyAccessors => PropertyAccess.__LS_Table;

        private static readonly List<CanvasGroup> groups = new List<CanvasGroup>();

        private static readonly Stack<List<IStateHostFollower>> followerLists = new Stack<List<IStateHostFollower>>();

        public static class Members
        {
            public static readonly StateMember Disabled = StateMember.Create<InteractionStateHost>(1);
            public static readonly StateMember Sources = StateMember.Create<InteractionStateHost>(2);
        }

        public static class StateAccess
        {
            public static readonly StateAccessor<InteractionStateHost, bool> Disabled = new StateAccessor<InteractionStateHost, bool>(Members.Disabled, nameof(disabled), __lsOwner => __lsOwner.disabled, (__lsOwner, __lsValue) => __lsOwner.__LS_Set_disabled(__lsValue), __lsOwner => __lsOwner.ApplyAvailabilityChange(), PropertyValueAdapters.Get<bool>());
            private static readonly StateAccessor[] __lsOwnAccess = {Disabled };
            public static readonly StateAccessor[] All = __lsOwnAccess;
        }

        public static class PropertyAccess
        {
            public static readonly PropertyReader<InteractionStateHost, InteractionStateSet> States = new PropertyReader<InteractionStateHost, InteractionStateSet>(nameof(States), static __lsOwner => __lsOwner.States);
            public static readonly PropertyReader<InteractionStateHost, CancellationToken> destroyCancellationToken = new PropertyReader<InteractionStateHost, CancellationToken>(nameof(destroyCancellationToken), static __lsOwner => __lsOwner.destroyCancellationToken);
            public static readonly PropertyAccessor<InteractionStateHost, bool> useGUILayout = new PropertyAccessor<InteractionStateHost, bool>(nameof(useGUILayout), static __lsOwner => __lsOwner.useGUILayout, static (__lsOwner, value) => __lsOwner.useGUILayout = value, PropertyValueAdapters.Get<bool>());
            public static readonly PropertyReader<InteractionStateHost, bool> didStart = new PropertyReader<InteractionStateHost, bool>(nameof(didStart), static __lsOwner => __lsOwner.didStart);
            public static readonly PropertyReader<InteractionStateHost, bool> didAwake = new PropertyReader<InteractionStateHost, bool>(nameof(didAwake), static __lsOwner => __lsOwner.didAwake);
            public static readonly PropertyAccessor<InteractionStateHost, bool> enabled = new PropertyAccessor<InteractionStateHost, bool>(nameof(enabled), static __lsOwner => __lsOwner.enabled, static (__lsOwner, value) => __lsOwner.enabled = value, PropertyValueAdapters.Get<bool>());
            public static readonly PropertyReader<InteractionStateHost, bool> isActiveAndEnabled = new PropertyReader<InteractionStateHost, bool>(nameof(isActiveAndEnabled), static __lsOwner => __lsOwner.isActiveAndEnabled);
            public static readonly PropertyReader<InteractionStateHost, Transform> transform = new PropertyReader<InteractionStateHost, Transform>(nameof(transform), static __lsOwner => __lsOwner.transform);
            public static readonly PropertyReader<InteractionStateHost, TransformHandle> transformHandle = new PropertyReader<InteractionStateHost, TransformHandle>(nameof(transformHandle), static __lsOwner => __lsOwner.transformHandle);
            public static readonly PropertyReader<InteractionStateHost, GameObject> gameObject = new PropertyReader<InteractionStateHost, GameObject>(nameof(gameObject), static __lsOwner => __lsOwner.gameObject);
            public static readonly PropertyAccessor<InteractionStateHost, string> tag = new PropertyAccessor<InteractionStateHost, string>(nameof(tag), static __lsOwner => __lsOwner.tag, static (__lsOwner, value) => __lsOwner.tag = value, PropertyValueAdapters.Get<string>());
            public static readonly PropertyAccessor<InteractionStateHost, string> name = new PropertyAccessor<InteractionStateHost, string>(nameof(name), static __lsOwner => __lsOwner.name, static (__lsOwner, value) => __lsOwner.name = value, PropertyValueAdapters.Get<string>());
            public static readonly PropertyAccessor<InteractionStateHost, HideFlags> hideFlags = new PropertyAccessor<InteractionStateHost, HideFlags>(nameof(hideFlags), static __lsOwner => __lsOwner.hideFlags, static (__lsOwner, value) => __lsOwner.hideFlags = value, PropertyValueAdapters.Enum<HideFlags>(static value => (long)value, static value => (HideFlags)(int)value));
            private static readonly IPropertyReader[] __lsOwnProperties = { StateAccess.Disabled, States, destroyCancellationToken, useGUILayout, didStart, didAwake, enabled, isActiveAndEnabled, transform, transformHandle, gameObject, tag, name, hideFlags };
            public static readonly IPropertyReader[] __LS_Table = __lsOwnProperties;
        }

        private sealed class __LS_sources_StateListAccess : IStateListAccess<InteractionStateSource>
        {
            internal static readonly __LS_sources_StateListAccess Instance = new __LS_sources_StateListAccess();
            int IStateListAccess<InteractionStateSource>.Count(object owner) { InteractionStateHost typed = (InteractionStateHost)owner; return typed.sources?.Length ?? 0; }
            InteractionStateSource IStateListAccess<InteractionStateSource>.Get(object owner, int index) { InteractionStateHost typed = (InteractionStateHost)owner; return typed.sources[index]; }
            void IStateListAccess<InteractionStateSource>.Mutate(object owner, in StateListMutation<InteractionStateSource> mutation) { InteractionStateHost typed = (InteractionStateHost)owner; StateListRules.ValidateReferences(in mutation, false, true, "sources"); StateOwnership.ValidateTransition<InteractionStateSource>(typed.sources, mutation, typed, "sources"); StateListMutation<InteractionStateSource> rollback = mutation.CaptureRollback(); mutation.CaptureCommitted(); var previous = typed.sources; var next = mutation.ToArray(); typed.sources = next; StateOwnership.Reconcile(previous, typed.sources, typed); try { typed.CommitSourcesState(); } catch (Exception primary) { rollback.CaptureCommitted(); var failed = typed.sources; typed.sources = previous; StateOwnership.Reconcile(failed, typed.sources, typed); try { typed.CommitSourcesState(); } catch (Exception rollbackException) { throw new AggregateException("State transition failed and its rollback also failed.", primary, rollbackException); } throw; } }
        }

        protected virtual void __LS_InitializeOwnedStateCore()
        {
            StateOwnership.Initialize(this);
        }

        protected virtual void __LS_VisitOwnedStateCore(IStateOwnershipVisitor visitor)
        {
            if (sources != null) foreach (var item in sources) visitor.Visit(item);
        }

        protected virtual void __LS_BindStateCollectionsCore()
        {
        }

        protected virtual void __LS_ValidateDeserializedStateCore()
        {
            if (sources == null) sources = Array.Empty<InteractionStateSource>();
            StateListRules.ValidateReferences(sources, false, true, "sources");
            StateOwnership.ValidateTransition<InteractionStateSource>(null, sources, this, "sources");
        }

        protected virtual bool __LS_ReplayStateMemberCore(IStateMemberReplay source, StateMember member)
        {
            if (source is InteractionStateHost typed && member == Members.Disabled) { __LS_Set_disabled(typed.disabled); return true; }
            return false;
        }

        void IStateOwnershipContainer.VisitOwnedState(IStateOwnershipVisitor visitor)
        {
            __LS_VisitOwnedStateCore(visitor);
        }

        bool IStateMemberReplay.ReplayStateMember(IStateMemberReplay source, StateMember member)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (!member.IsValid) throw new ArgumentException("A generated member token is required.", nameof(member));
            return __LS_ReplayStateMemberCore(source, member);
        }

        [GeneratedCodeAttribute("BelraLix.StateCodeGen", "1.0")]
        protected void CaptureStateAfterDeserialize()
        {
            __LS_ValidateDeserializedStateCore();
            __LS_InitializeOwnedStateCore();
            __LS_BindStateCollectionsCore();
        }

        private void __LS_Set_disabled(bool candidate)
        {
            if (ValueEquality<bool>.Same(disabled, candidate)) { disabled = candidate; return; }
            bool previous = disabled;
            disabled = candidate;
            try { ApplyAvailabilityChange(); }
            catch (Exception primary)
            {
                disabled = previous;
                try { ApplyAvailabilityChange(); }
                catch (Exception rollback) { throw new AggregateException("State transition failed and its rollback also failed.", primary, rollback); }
                throw;
            }
        }

        private void SetSourcesState(InteractionStateSource[] candidate)
        {
            if (candidate == null) candidate = Array.Empty<InteractionStateSource>();
            StateListMutation<InteractionStateSource> mutation = StateListMutation<InteractionStateSource>.CreateReplacement(candidate);
            StateListRules.ValidateReferences(in mutation, false, true, "sources");
            StateOwnership.ValidateTransition(sources, candidate, this, "sources");
            bool changed = !StateCollection.ContentEquals<InteractionStateSource, InteractionStateSource, SameTypeStateCollectionElement<InteractionStateSource, IdentityStateCollectionElement<InteractionStateSource>>>(sources, candidate);
            var previous = sources;
            sources = candidate;
            if (changed) StateOwnership.Reconcile(previous, sources, this);
            if (!changed) return;
            try { ApplySourcesChange(); }
            catch (Exception primary)
            {
                sources = previous; StateOwnership.Reconcile(candidate, sources, this);
                try { ApplySourcesChange(); }
                catch (Exception rollback) { throw new AggregateException("State transition failed and its rollback also failed.", primary, rollback); }
                throw;
            }
        }

        private void CommitSourcesState()
        {
            ApplySourcesChange();
        }

        public StateList<InteractionStateSource> Sources => new StateList<InteractionStateSource>(this, __LS_sources_StateListAccess.Instance);
    }

    public readonly struct InteractionSignals
    {
        public readonly bool PointerInside;
        public readonly bool PointerDown;
        public readonly bool PointerPressedInside;
        public readonly bool Chosen;
        public readonly bool Focused;
        public readonly bool FocusFromKey;
        public readonly bool Interactable;
        public readonly bool Touch;

        public InteractionSignals( bool pointerInside, bool pointerDown, bool chosen, bool focused, bool focusFromKey,
                                   bool interactable, bool touch ) : this( pointerInside, pointerDown, chosen, focused,
            focusFromKey, interactable, touch, pointerInside && pointerDown ) { }

        public InteractionSignals( bool pointerInside, bool pointerDown, bool chosen, bool focused, bool focusFromKey,
                                   bool interactable, bool touch, bool pointerPressedInside )
        {
            PointerInside = pointerInside;
            PointerDown = pointerDown;
            PointerPressedInside = pointerPressedInside;
            Chosen = chosen;
            Focused = focused;
            FocusFromKey = focusFromKey;
            Interactable = interactable;
            Touch = touch;
        }
    }
}
