// Generated half of BelraLixRectMask, written in the form BelraLix.StateCodeGen gives a state component.
using System;
using System.CodeDom.Compiler;
using System.Threading;
using UnityEngine;

namespace BelraLix
{
    public sealed partial class BelraLixRectMask : IStateOwnershipContainer, IStateMemberReplay, IStateAccessSource, IPropertySource
    {
        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public Vector4 Padding { get => padding; set => __LS_Set_padding(value); }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public Vector2 Softness { get => softness; set => __LS_Set_softness(value); }

        private void __LS_Set_padding(Vector4 candidate)
        {
            if (ValueEquality<Vector4>.Same(padding, candidate)) { padding = candidate; return; }
            Vector4 previous = padding;
            padding = candidate;
            try { ApplyShapeChange(); }
            catch (Exception primary) { padding = previous; try { ApplyShapeChange(); } catch (Exception rollback) { throw new AggregateException("State transition failed and its rollback also failed.", primary, rollback); } throw; }
        }

        private void __LS_Set_softness(Vector2 candidate)
        {
            if (ValueEquality<Vector2>.Same(softness, candidate)) { softness = candidate; return; }
            Vector2 previous = softness;
            softness = candidate;
            try { __LS_Notify_softness(previous); }
            catch (Exception primary) { Vector2 rejected = softness; softness = previous; try { __LS_Notify_softness(rejected); } catch (Exception rollback) { throw new AggregateException("State transition failed and its rollback also failed.", primary, rollback); } throw; }
        }

        private void __LS_Notify_softness(Vector2 previous) => ApplySoftnessChange(previous, ref softness);

        public static class StateAccess
        {
            public static readonly StateAccessor<BelraLixRectMask, Vector4> Padding = new StateAccessor<BelraLixRectMask, Vector4>(Members.Padding, nameof(padding), __lsOwner => __lsOwner.padding, (__lsOwner, __lsValue) => __lsOwner.__LS_Set_padding(__lsValue), __lsOwner => __lsOwner.ApplyShapeChange(), PropertyValueAdapters.Get<Vector4>());
            public static readonly StateAccessor<BelraLixRectMask, Vector2> Softness = new StateAccessor<BelraLixRectMask, Vector2>(Members.Softness, nameof(softness), __lsOwner => __lsOwner.softness, (__lsOwner, __lsValue) => __lsOwner.__LS_Set_softness(__lsValue), null, PropertyValueAdapters.Get<Vector2>());
            private static readonly StateAccessor[] __lsOwnAccess = { Padding, Softness };
            public static readonly StateAccessor[] All = __lsOwnAccess;
        }

        public static class PropertyAccess
        {
            public static readonly PropertyReader<BelraLixRectMask, CancellationToken> destroyCancellationToken = new PropertyReader<BelraLixRectMask, CancellationToken>(nameof(destroyCancellationToken), static __lsOwner => __lsOwner.destroyCancellationToken);
            public static readonly PropertyAccessor<BelraLixRectMask, bool> useGUILayout = new PropertyAccessor<BelraLixRectMask, bool>(nameof(useGUILayout), static __lsOwner => __lsOwner.useGUILayout, static (__lsOwner, value) => __lsOwner.useGUILayout = value, PropertyValueAdapters.Get<bool>());
            public static readonly PropertyReader<BelraLixRectMask, bool> didStart = new PropertyReader<BelraLixRectMask, bool>(nameof(didStart), static __lsOwner => __lsOwner.didStart);
            public static readonly PropertyReader<BelraLixRectMask, bool> didAwake = new PropertyReader<BelraLixRectMask, bool>(nameof(didAwake), static __lsOwner => __lsOwner.didAwake);
            public static readonly PropertyAccessor<BelraLixRectMask, bool> enabled = new PropertyAccessor<BelraLixRectMask, bool>(nameof(enabled), static __lsOwner => __lsOwner.enabled, static (__lsOwner, value) => __lsOwner.enabled = value, PropertyValueAdapters.Get<bool>());
            public static readonly PropertyReader<BelraLixRectMask, bool> isActiveAndEnabled = new PropertyReader<BelraLixRectMask, bool>(nameof(isActiveAndEnabled), static __lsOwner => __lsOwner.isActiveAndEnabled);
            public static readonly PropertyReader<BelraLixRectMask, Transform> transform = new PropertyReader<BelraLixRectMask, Transform>(nameof(transform), static __lsOwner => __lsOwner.transform);
            public static readonly PropertyReader<BelraLixRectMask, TransformHandle> transformHandle = new PropertyReader<BelraLixRectMask, TransformHandle>(nameof(transformHandle), static __lsOwner => __lsOwner.transformHandle);
            public static readonly PropertyReader<BelraLixRectMask, GameObject> gameObject = new PropertyReader<BelraLixRectMask, GameObject>(nameof(gameObject), static __lsOwner => __lsOwner.gameObject);
            public static readonly PropertyAccessor<BelraLixRectMask, string> tag = new PropertyAccessor<BelraLixRectMask, string>(nameof(tag), static __lsOwner => __lsOwner.tag, static (__lsOwner, value) => __lsOwner.tag = value, PropertyValueAdapters.Get<string>());
            public static readonly PropertyAccessor<BelraLixRectMask, string> name = new PropertyAccessor<BelraLixRectMask, string>(nameof(name), static __lsOwner => __lsOwner.name, static (__lsOwner, value) => __lsOwner.name = value, PropertyValueAdapters.Get<string>());
            public static readonly PropertyAccessor<BelraLixRectMask, HideFlags> hideFlags = new PropertyAccessor<BelraLixRectMask, HideFlags>(nameof(hideFlags), static __lsOwner => __lsOwner.hideFlags, static (__lsOwner, value) => __lsOwner.hideFlags = value, PropertyValueAdapters.Enum<HideFlags>(static value => (long)value, static value => (HideFlags)(int)value));
            private static readonly IPropertyReader[] __lsOwnProperties = { StateAccess.Padding, StateAccess.Softness, destroyCancellationToken, useGUILayout, didStart, didAwake, enabled, isActiveAndEnabled, transform, transformHandle, gameObject, tag, name, hideFlags };
            public static readonly IPropertyReader[] __LS_Table = __lsOwnProperties;
        }

        StateAccessor[] IStateAccessSource.StateAccessors => StateAccess.All;

        StateAccessor[] IStateAccessSource.MarkedStateAccessors => StateAccessors.None;

        IPropertyReader[] IPropertySource.PropertyAccessors => PropertyAccess.__LS_Table;

        private void __LS_InitializeOwnedStateCore() => StateOwnership.Initialize(this);

        private void __LS_VisitOwnedStateCore(IStateOwnershipVisitor visitor) { }

        private void __LS_BindStateCollectionsCore() { }

        private void __LS_ValidateDeserializedStateCore() { }

        private bool __LS_ReplayStateMemberCore(IStateMemberReplay source, StateMember member)
        {
            if (source is BelraLixRectMask typed)
            {
                if (member == Members.Padding) { __LS_Set_padding(typed.padding); return true; }
                if (member == Members.Softness) { __LS_Set_softness(typed.softness); return true; }
            }
            return false;
        }

        void IStateOwnershipContainer.VisitOwnedState(IStateOwnershipVisitor visitor) => __LS_VisitOwnedStateCore(visitor);

        bool IStateMemberReplay.ReplayStateMember(IStateMemberReplay source, StateMember member)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (!member.IsValid) throw new ArgumentException("A generated member token is required.", nameof(member));
            return __LS_ReplayStateMemberCore(source, member);
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        private void CaptureStateAfterDeserialize()
        {
            __LS_ValidateDeserializedStateCore();
            __LS_InitializeOwnedStateCore();
            __LS_BindStateCollectionsCore();
        }
    }
}
