using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// Bends text along a circular arc. While <see cref="Circle"/> fills the text's box, the arc
    /// comes from <see cref="Angle"/> and is pinned at the point chosen by <see cref="Origin"/>;
    /// each line gets its own concentric ring, its radius offset from the reference radius by how
    /// far the line's top edge sits from the reference top. With a circle box of its own, the
    /// lines wrap around the circle inscribed in that box instead.
    /// </summary>
    [Serializable]
    [GenerateParameters]
    [TypeGroup("Layout", 2)]
    [TypeDescription("Places glyphs along a circular baseline arc.")]
    public sealed class ArcModifier : BaselineCurveModifier<ArcModifier.Shape, ArcModifier.Ring>,
        IStateOwnershipContainer, IStateMemberReplay, IStateAccessSource, IPropertySource
    {
        public static class Members
        {
            public static readonly StateMember Angle = StateMember.Create<ArcModifier>(1);
            public static readonly StateMember Origin = StateMember.Create<ArcModifier>(2);
            public static readonly StateMember Circle = StateMember.Create<ArcModifier>(3);
        }

        [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")]
        protected internal override ParameterDescriptorSet Descriptors => Param.All;

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        void CaptureStateAfterDeserialize()
        {
            __LS_ValidateDeserializedStateCore();
            __LS_InitializeOwnedStateCore();
            __LS_BindStateCollectionsCore();
        }

        void IStateOwnershipContainer.VisitOwnedState(IStateOwnershipVisitor visitor)
        {
            __LS_VisitOwnedStateCore(visitor);
        }

        public static class Param
        {
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")]
            public static readonly ParameterDescriptor<ArcModifier, float> Angle = ParameterDescriptor.From<ArcModifier, float>(StateAccess.Angle, 0);

            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")]
            public static readonly ParameterDescriptor<ArcModifier, ArcOrigin> Origin = ParameterDescriptor.FromEnum<ArcModifier, ArcOrigin>(StateAccess.Origin, 1);

            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")]
            public static readonly ParameterDescriptorSet All = new ParameterDescriptorSet(
                typeof(ArcModifier),
                2,
                null,
                Angle,
                Origin);
        }

        [Tooltip("Arc sweep in degrees: zero is straight, positive arches upward, and negative downward. Unused once Circle has a box of its own.")]
        [SerializeField]
        [Parameter]
        [Essential]
        [Range(-360, 360)]
        [NumberStateProperty(nameof(MarkMeshDirty), Min = -360, Max = 360)]
        float angle = 90;

        [Tooltip("Which point of the text stays put while the rest bends away. Alignment follows the edge the line was aligned to, so an aligned label keeps its pinned end where it is. Unused once Circle has a box of its own.")]
        [SerializeField]
        [Parameter]
        [Essential]
        [StateProperty(nameof(MarkMeshDirty))]
        ArcOrigin origin;

        [Tooltip("Box the circle is inscribed in, placed against the text's own box: the position offsets it, the smaller side gives the diameter. Leave it filling the box to derive the circle from Angle instead.")]
        [SerializeField]
        [StateProperty(nameof(MarkMeshDirty))]
        RectPlacement circle = RectPlacement.Fill;

        /// <summary>
        /// Largest sweep in degrees of any line in the current layout.
        /// </summary>
        public float Sweep => sweep;

        [NonSerialized]
        float centerX;
        [NonSerialized]
        float originX;
        [NonSerialized]
        float referenceRadius;
        [NonSerialized]
        float referenceTop;
        [NonSerialized]
        float anchorShift;
        [NonSerialized]
        float turn;
        [NonSerialized]
        float rangeWidth;
        [NonSerialized]
        float sweep;
        [NonSerialized]
        OrderedEventHandler<LayoutWidthContext> resolveWidthCallback;

        protected override string AttributeKey => "arc";

        const float TaylorThreshold = 0.01f;
        const float MinRadius = 0.01f;

        protected override Shape ResolveShape(in RangeApplyContext context) =>
            new Shape
            {
                angle = Mathf.Clamp(Param.Angle.Resolve(this, in context), -360, 360),
                origin = Param.Origin.Resolve(this, in context),
            };

        /// <summary>
        /// While <see cref="Circle"/> fills the box a zero angle bends nothing; a circle box of
        /// its own bends the text at any angle.
        /// </summary>
        protected override bool Bends(in Shape shape) => !circle.IsFill || shape.angle != 0;

        protected override void OnEnable()
        {
            base.OnEnable();
            resolveWidthCallback ??= OnResolveLayoutWidth;
            uniText.OnResolveLayoutWidth.Subscribe(resolveWidthCallback, 0);
        }

        protected override void OnDisable()
        {
            uniText.OnResolveLayoutWidth.Unsubscribe(resolveWidthCallback);
            base.OnDisable();
        }

        void OnResolveLayoutWidth(ref LayoutWidthContext context)
        {
            if (circle.IsFill)
                return;
            Rail(circle, context.box, out _, out float radius);
            if (radius >= MinRadius)
                context.width = radius * 2 * Mathf.PI;
        }

        protected override void BeginPrepare()
        {
            sweep = 0;
        }

        protected override bool BeginRange(in Shape shape, in BaselineExtent extent)
        {
            rangeWidth = extent.Width;
            if (circle.IsFill)
            {
                if (shape.angle == 0)
                    return false;
                centerX = originX = OriginX(shape.origin, extent);
                referenceRadius = extent.Width / (shape.angle * Mathf.Deg2Rad);
                referenceTop = shape.angle > 0 ? extent.MinTop : extent.MaxTop;
                anchorShift = 0;
                turn = 0;
                return true;
            }
            ResolveCircle(out var center, out var radius);
            if (radius < MinRadius)
                return false;
            turn = circle.rotation * Mathf.Deg2Rad;
            centerX = center.x;
            originX = radius * Mathf.PI;
            referenceRadius = extent.FirstBaseline >= center.y ? radius : -radius;
            referenceTop = extent.MaxTop;
            anchorShift = center.y + referenceRadius - extent.FirstBaseline;
            return true;
        }

        protected override Ring AddLine(float top)
        {
            float radius = referenceRadius + top - referenceTop;
            if (radius is < MinRadius and > -MinRadius)
                return new Ring { centerX = centerX, originX = originX, shiftY = anchorShift };
            float sweep = Mathf.Abs(rangeWidth / radius) * Mathf.Rad2Deg;
            if (sweep > this.sweep)
                this.sweep = sweep;
            return new Ring
            {
                centerX = centerX,
                originX = originX + turn * radius,
                radius = radius,
                radiansPerUnit = 1 / radius,
                shiftY = anchorShift,
            };
        }

        protected override void Place(in Ring line, float x, float baselineY, out Vector2 position, out Vector2 tangent)
        {
            if (line.radiansPerUnit == 0)
            {
                position = new Vector2(x, baselineY + line.shiftY);
                tangent = new Vector2(1, 0);
                return;
            }
            float theta = (x - line.originX) * line.radiansPerUnit;
            float sin = Mathf.Sin(theta);
            float cos = Mathf.Cos(theta);
            float thetaSquared = theta * theta;
            float dy = Mathf.Abs(theta) < TaylorThreshold
                ? thetaSquared * (-0.5f + thetaSquared / 24) * line.radius
                : (cos - 1) * line.radius;
            position = new Vector2(
                line.centerX + sin * line.radius,
                baselineY + line.shiftY + dy);
            tangent = new Vector2(cos, -sin);
        }

        /// <summary>
        /// Resolves the circle inscribed in <paramref name="placement"/> against
        /// <paramref name="box"/>: the radius is half the smaller side of the unrotated rect, and
        /// the center is that rect's center turned about its pivot by the placement's
        /// <b>rotation</b>.
        /// </summary>
        public static void Rail(in RectPlacement placement, Rect box, out Vector2 center, out float radius)
        {
            RectPlacement upright = placement;
            upright.rotation = 0;
            Rect rect = upright.Resolve(box);
            radius = Mathf.Min(rect.width, rect.height) * 0.5f;
            center = rect.center;
            if (placement.rotation == 0)
                return;
            Vector2 pivot = upright.PivotOf(rect);
            float rotation = placement.rotation * Mathf.Deg2Rad;
            float cos = Mathf.Cos(rotation);
            float sin = Mathf.Sin(rotation);
            Vector2 d = center - pivot;
            center = pivot + new Vector2(d.x * cos - d.y * sin, d.x * sin + d.y * cos);
        }

        void ResolveCircle(out Vector2 center, out float radius)
        {
            Rect gen = uniText.MeshGenerator.RectOffset;
            Rail(circle, gen, out center, out radius);
            center = new Vector2(center.x - gen.xMin, center.y - gen.yMax);
        }

        /// <summary>
        /// The x the arc is pinned at: the side picked in <paramref name="origin"/>, or otherwise
        /// the side the line was aligned to, with start and end alignment following the reading
        /// direction.
        /// </summary>
        static float OriginX(ArcOrigin origin, in BaselineExtent extent)
        {
            ArcOrigin side = origin != ArcOrigin.Alignment ? origin : extent.Alignment switch
            {
                HorizontalAlignment.Left => ArcOrigin.Left,
                HorizontalAlignment.Right => ArcOrigin.Right,
                HorizontalAlignment.Center => ArcOrigin.Center,
                HorizontalAlignment.End => extent.IsRtl ? ArcOrigin.Left : ArcOrigin.Right,
                _ => extent.IsRtl ? ArcOrigin.Right : ArcOrigin.Left,
            };
            return side switch
            {
                ArcOrigin.Left => extent.MinX,
                ArcOrigin.Right => extent.MaxX,
                _ => extent.CenterX,
            };
        }

        StateAccessor[] IStateAccessSource.StateAccessors => StateAccess.All;

        StateAccessor[] IStateAccessSource.MarkedStateAccessors => StateAccess.Marked;

        IPropertyReader[] IPropertySource.PropertyAccessors => PropertyAccess.__LS_Table;

        public struct Shape
        {
            internal float angle;
            internal ArcOrigin origin;
        }

        public struct Ring
        {
            internal float centerX;
            internal float originX;
            internal float radius;
            internal float radiansPerUnit;
            internal float shiftY;
        }

        /// <summary>
        /// Typed accessors for the serialized state members.
        /// </summary>
        public static class StateAccess
        {
            public static readonly StateAccessor<ArcModifier, float> Angle =
                new StateAccessor<ArcModifier, float>(
                    Members.Angle,
                    "angle",
                    (ArcModifier value) => value.angle,
                    (ArcModifier value, float candidate) =>
                    {
                        value.__LS_Set_angle(candidate);
                    },
                    (ArcModifier value) =>
                    {
                        value.MarkMeshDirty(Members.Angle);
                    },
                    PropertyValueAdapters.Get<global::System.Single>());

            public static readonly StateAccessor<ArcModifier, ArcOrigin> Origin =
                new StateAccessor<ArcModifier, ArcOrigin>(
                    Members.Origin,
                    "origin",
                    (ArcModifier value) => value.origin,
                    (ArcModifier value, ArcOrigin candidate) =>
                    {
                        value.__LS_Set_origin(candidate);
                    },
                    (ArcModifier value) =>
                    {
                        value.MarkMeshDirty(Members.Origin);
                    },
                    PropertyValueAdapters.Enum<global::BelraLix.ArcOrigin>(
                        (global::BelraLix.ArcOrigin value) => (long)value,
                        value => (global::BelraLix.ArcOrigin)value));

            public static readonly StateAccessor<ArcModifier, RectPlacement> Circle =
                new StateAccessor<ArcModifier, RectPlacement>(
                    Members.Circle,
                    "circle",
                    (ArcModifier value) => value.circle,
                    (ArcModifier value, RectPlacement candidate) =>
                    {
                        value.__LS_Set_circle(candidate);
                    },
                    (ArcModifier value) =>
                    {
                        value.MarkMeshDirty(Members.Circle);
                    },
                    PropertyValueAdapters.Get<global::BelraLix.RectPlacement>());

            private static readonly StateAccessor[] __lsOwnAccess = new global::BelraLix.StateAccessor[]
            {
                Angle,
                Origin,
                Circle,
            };

            public static readonly StateAccessor[] All = __lsOwnAccess;

            private static readonly StateAccessor[] __lsOwnMarked = new global::BelraLix.StateAccessor[]
            {
                Angle,
                Origin,
            };

            public static readonly StateAccessor[] Marked = __lsOwnMarked;
        }

        /// <summary>
        /// Readers for the properties exposed at runtime.
        /// </summary>
        public static class PropertyAccess
        {
            public static readonly PropertyReader<ArcModifier, float> Sweep =
                new PropertyReader<ArcModifier, float>(
                    "Sweep",
                    (ArcModifier owner) => owner.Sweep);

            public static readonly PropertyReader<ArcModifier, bool> IsInitialized =
                new PropertyReader<ArcModifier, bool>(
                    "IsInitialized",
                    (ArcModifier owner) => owner.IsInitialized);

            private static readonly global::BelraLix.IPropertyReader[] __lsOwnProperties = new global::BelraLix.IPropertyReader[]
            {
                StateAccess.Angle,
                StateAccess.Origin,
                StateAccess.Circle,
                Sweep,
                IsInitialized,
            };

            public static readonly global::BelraLix.IPropertyReader[] __LS_Table = __lsOwnProperties;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public struct __LS_ValueSnapshot
        {
            internal ArcModifier value;
            internal float state_angle;
            internal ArcOrigin state_origin;
            internal RectPlacement state_circle;

            public bool StateEquals(ArcModifier current)
            {
                if (current == null)
                    return value == null;
                if (value == null)
                    return false;
                if (!ReferenceEquals(value, current))
                    return false;
                if (!state_angle.Equals(current.angle))
                    return false;
                if (!ValueEquality<global::BelraLix.ArcOrigin>.Same(state_origin, current.origin))
                    return false;
                if (!current.circle.StateEquals(in state_circle))
                    return false;
                return true;
            }

            public bool StateEquals(in __LS_ValueSnapshot current)
            {
                if ((value == null) != (current.value == null))
                    return false;
                if (value == null)
                    return true;
                if (!ReferenceEquals(value, current.value))
                    return false;
                if (!state_angle.Equals(current.state_angle))
                    return false;
                if (!ValueEquality<global::BelraLix.ArcOrigin>.Same(state_origin, current.state_origin))
                    return false;
                if (!current.state_circle.StateEquals(in state_circle))
                    return false;
                return true;
            }

            public ArcModifier Restore()
            {
                if (value == null)
                    return null;
                value.__LS_RestoreValueSnapshot(in this);
                value.__LS_BindStateCollectionsCore();
                return value;
            }

            public void CopyFrom(in __LS_ValueSnapshot source)
            {
                if (source.value == null)
                {
                    this = default;
                    return;
                }
                value = source.value;
                state_angle = source.state_angle;
                state_origin = source.state_origin;
                state_circle = source.state_circle.CaptureStateSnapshot();
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public readonly struct __LS_ValueSnapshotStrategy
            : IStateCollectionElementSnapshot<ArcModifier, __LS_ValueSnapshot>
        {
            public void Capture(ArcModifier value, ref __LS_ValueSnapshot snapshot)
            {
                if (value == null)
                {
                    snapshot = default;
                    return;
                }

                value.__LS_CaptureValueSnapshot(ref snapshot);
            }

            public void CopySnapshot(in __LS_ValueSnapshot source, ref __LS_ValueSnapshot destination)
            {
                destination.CopyFrom(in source);
            }

            public bool StateEquals(ArcModifier value, in __LS_ValueSnapshot snapshot)
            {
                return snapshot.StateEquals(value);
            }

            public bool SnapshotEquals(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current)
            {
                return previous.StateEquals(in current);
            }

            public bool SnapshotValuesEqual(
                in __LS_ValueSnapshot previous,
                in __LS_ValueSnapshot current)
            {
                return __LS_ValueEquals(previous.value, current.value);
            }

            public ArcModifier Restore(in __LS_ValueSnapshot snapshot)
            {
                return snapshot.Restore();
            }

            public ArcModifier SnapshotValue(in __LS_ValueSnapshot snapshot)
            {
                return snapshot.value;
            }

            public bool ValuesEqual(ArcModifier previous, ArcModifier current)
            {
                return __LS_ValueEquals(previous, current);
            }

            void IStateCollectionElementSnapshot<ArcModifier, __LS_ValueSnapshot>.CopySnapshot(
                in __LS_ValueSnapshot source,
                ref __LS_ValueSnapshot destination)
            {
                CopySnapshot(in source, ref destination);
            }

            bool IStateCollectionElementSnapshot<ArcModifier, __LS_ValueSnapshot>.StateEquals(
                ArcModifier value,
                in __LS_ValueSnapshot snapshot)
            {
                return StateEquals(value, in snapshot);
            }

            bool IStateCollectionElementSnapshot<ArcModifier, __LS_ValueSnapshot>.SnapshotEquals(
                in __LS_ValueSnapshot previous,
                in __LS_ValueSnapshot current)
            {
                return SnapshotEquals(in previous, in current);
            }

            bool IStateCollectionElementSnapshot<ArcModifier, __LS_ValueSnapshot>.SnapshotValuesEqual(
                in __LS_ValueSnapshot previous,
                in __LS_ValueSnapshot current)
            {
                return SnapshotValuesEqual(in previous, in current);
            }

            ArcModifier IStateCollectionElementSnapshot<ArcModifier, __LS_ValueSnapshot>.Restore(
                in __LS_ValueSnapshot snapshot)
            {
                return Restore(in snapshot);
            }

            ArcModifier IStateCollectionElementSnapshot<ArcModifier, __LS_ValueSnapshot>.SnapshotValue(
                in __LS_ValueSnapshot snapshot)
            {
                return SnapshotValue(in snapshot);
            }
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public float Angle
        {
            get => angle;
            set
            {
                __LS_Set_angle(value);
            }
        }

        void __LS_Set_angle(float candidate)
        {
            if (candidate < -360f)
            {
                candidate = -360f;
            }

            if (candidate > 360f)
            {
                candidate = 360f;
            }

            if (angle.Equals(candidate))
            {
                angle = candidate;
                return;
            }

            float previous = angle;
            try
            {
                angle = candidate;
                MarkMeshDirty(Members.Angle);
            }
            catch (Exception transitionFailure)
            {
                angle = previous;
                try
                {
                    MarkMeshDirty(Members.Angle);
                }
                catch (Exception restoreFailure)
                {
                    throw new AggregateException(
                        "State transition failed and its rollback also failed.",
                        transitionFailure,
                        restoreFailure);
                }
                throw;
            }
        }
        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public ArcOrigin Origin
        {
            get => origin;
            set
            {
                __LS_Set_origin(value);
            }
        }

        void __LS_Set_origin(ArcOrigin candidate)
        {
            if (ValueEquality<global::BelraLix.ArcOrigin>.Same(origin, candidate))
            {
                origin = candidate;
                return;
            }

            ArcOrigin previous = origin;
            try
            {
                origin = candidate;
                MarkMeshDirty(Members.Origin);
            }
            catch (Exception transitionFailure)
            {
                origin = previous;
                try
                {
                    MarkMeshDirty(Members.Origin);
                }
                catch (Exception restoreFailure)
                {
                    throw new AggregateException(
                        "State transition failed and its rollback also failed.",
                        transitionFailure,
                        restoreFailure);
                }
                throw;
            }
        }
        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public RectPlacement Circle
        {
            get => circle;
            set
            {
                __LS_Set_circle(value);
            }
        }

        void __LS_Set_circle(RectPlacement candidate)
        {
            if (candidate.StateEquals(in circle))
            {
                circle = candidate.CaptureStateSnapshot();
                return;
            }

            var previous = circle.CaptureStateSnapshot();
            try
            {
                circle = candidate.CaptureStateSnapshot();
                MarkMeshDirty(Members.Circle);
            }
            catch (Exception transitionFailure)
            {
                circle = previous.CaptureStateSnapshot();
                try
                {
                    MarkMeshDirty(Members.Circle);
                }
                catch (Exception restoreFailure)
                {
                    throw new AggregateException(
                        "State transition failed and its rollback also failed.",
                        transitionFailure,
                        restoreFailure);
                }
                throw;
            }
        }

        internal void __LS_CaptureValueSnapshot(ref __LS_ValueSnapshot snapshot)
        {
            snapshot.value = this;
            snapshot.state_angle = angle;
            snapshot.state_origin = origin;
            snapshot.state_circle = circle.CaptureStateSnapshot();
        }

        internal void __LS_RestoreValueSnapshot(in __LS_ValueSnapshot snapshot)
        {
            angle = snapshot.state_angle;
            origin = snapshot.state_origin;
            circle = snapshot.state_circle.CaptureStateSnapshot();
        }

        internal static bool __LS_ValueEquals(ArcModifier previous, ArcModifier current)
        {
            return ReferenceEquals(previous, current);
        }

        void __LS_InitializeOwnedStateCore()
        {
            StateOwnership.Initialize(this);
        }

        void __LS_VisitOwnedStateCore(IStateOwnershipVisitor visitor) { }

        void __LS_BindStateCollectionsCore() { }

        void __LS_ValidateDeserializedStateCore() { }

        protected override BaseModifier __LS_CreateStateCopyCore()
        {
            return new ArcModifier();
        }

        protected override void __LS_CopyStateCore(
            object source,
            StateCopyContext context)
        {
            base.__LS_CopyStateCore(source, context);
            var __lsTypedSource = (ArcModifier)source;
            angle = __lsTypedSource.angle;
            origin = __lsTypedSource.origin;
            circle = __lsTypedSource.circle.CaptureStateSnapshot();
        }

        protected override void __LS_ReplayStateCore(
            object source,
            StateCopyContext context)
        {
            base.__LS_ReplayStateCore(source, context);
            var __lsTypedSource = (ArcModifier)source;
            __LS_Set_angle(__lsTypedSource.angle);
            __LS_Set_origin(__lsTypedSource.origin);
            __LS_Set_circle(__lsTypedSource.circle.CaptureStateSnapshot());
        }

        protected override void __LS_FinishStateCopyCore()
        {
            base.__LS_FinishStateCopyCore();
            __LS_InitializeOwnedStateCore();
            __LS_BindStateCollectionsCore();
        }

        bool IStateMemberReplay.ReplayStateMember(
            IStateMemberReplay source,
            StateMember member)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            if (!member.IsValid)
            {
                throw new ArgumentException(
                    "A generated member token is required.",
                    nameof(member));
            }
            return __LS_ReplayStateMemberCore(source, member);
        }

        bool __LS_ReplayStateMemberCore(
            IStateMemberReplay source,
            StateMember member)
        {
            var typedSource = source as ArcModifier;
            if (typedSource != null)
            {
                if (member == Members.Angle)
                {
                    __LS_Set_angle(typedSource.angle);
                    return true;
                }
                if (member == Members.Origin)
                {
                    __LS_Set_origin(typedSource.origin);
                    return true;
                }
                if (member == Members.Circle)
                {
                    __LS_Set_circle(typedSource.circle.CaptureStateSnapshot());
                    return true;
                }
            }
            return false;
        }
    }
}
