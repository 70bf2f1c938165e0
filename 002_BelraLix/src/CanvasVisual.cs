using System;
using System.CodeDom.Compiler;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

namespace BelraLix
{
    /// <summary>
    /// A visual drawn on a canvas through a <see cref="CanvasHost"/>, with the lifetime a MonoBehaviour has.
    /// Create one by overriding <see cref="DefaultMaterial"/> and <see cref="Rebuild"/>.
    /// </summary>
    [DisallowMultipleComponent, ExecuteAlways, RequireComponent(typeof(RectTransform), typeof(CanvasRenderer))]
    public abstract partial class CanvasVisual : MonoBehaviour, ICanvasHostClient, IClippable, IMaskable, global::BelraLix.IStateAccessSource
    {
        [SerializeField, Tooltip("Tint multiplied into everything this visual draws."), Animatable, StateProperty(nameof(ApplyColorChange))]
        private Color color = Color.white;

        [SerializeField, Tooltip("Material to draw with instead of the visual's own. Leave empty for the default."), StateProperty(nameof(ApplyMaterialChange))]
        private Material material;

        [SerializeField, Tooltip("Whether pointer raycasts hit this visual."), StateProperty(nameof(ApplyRaycastChange))]
        private bool raycastTarget = true;

        [SerializeField, Tooltip("Inset of the raycast rect from each edge: left, bottom, right, top. Negative values grow it."), StateProperty(nameof(ApplyRaycastChange))]
        private Vector4 raycastPadding;

        [SerializeField, Tooltip("Whether a rect mask or a stencil Mask above clips this visual."), StateProperty(nameof(ApplyMaskableChange))]
        private bool maskable = true;

        private CanvasHost host;

        protected abstract Material DefaultMaterial { get; }

        /// <summary>Rewrite the draw data.</summary>
        protected abstract void Rebuild(bool vertices, bool material);

        public CanvasHost Host => host ?? (host = new CanvasHost(this));

        public RectTransform RectTransform => (RectTransform)transform;

        public CanvasRenderer CanvasRenderer => Host.Renderer;

        public Canvas Canvas => Host.Canvas;

        /// <summary>Whether the host currently considers this visual visible.</summary>
        public bool IsVisible => Host.IsVisible;

        public event Action<bool> VisibilityChanged
        {
            add => Host.VisibilityChanged += value;

            remove => Host.VisibilityChanged -= value;
        }

        /// <summary>The material this visual is actually drawn with.</summary>
        public Material MaterialForRendering => Host.Resolve(material != null ? material : DefaultMaterial, 0);

        /// <summary>
        /// The rect this visual occupies, in its own local space. Defaults to the RectTransform's rect.
        /// A visual with its own geometry overrides this and <see cref="Hit"/>.
        /// </summary>
        public virtual Rect DrawBounds => RectTransform.rect;

        /// <summary>Whether a local point lands on the visual. Defaults to hitting the whole rect.</summary>
        public virtual bool Hit(Vector2 localPoint) => true;

        /// <summary>The texture the visual samples, if any.</summary>
        public virtual Texture MainTexture => null;

        /// <summary>Extra per-vertex channels the visual's shader reads.</summary>
        public virtual AdditionalCanvasShaderChannels ShaderChannels => 0;

        void ICanvasHostClient.Rebuild(bool vertices, bool material) => Rebuild(vertices, material);

        protected virtual void OnColorChanged() => Host.Tint = color;

        protected virtual void OnMaterialChanged() => Host.SetMaterialDirty();

        // ExecuteAlways, so these also run in edit mode.
        protected virtual void OnEnable()
        {
            OnColorChanged();
            Host.Enable();
        }

        protected virtual void OnDisable() => Host.Disable();

        /// <summary>
        /// Before the parent changes, while canvas and mask state still reflect the old ancestry. Nothing
        /// happens while the host has not been created yet.
        /// </summary>
        protected virtual void OnBeforeTransformParentChanged() => host?.BeforeParentChange();

        protected virtual void OnTransformParentChanged() => host?.HierarchyChanged();

        protected virtual void OnCanvasHierarchyChanged() => host?.HierarchyChanged();

        protected virtual void OnRectTransformDimensionsChange() => host?.RectChanged();

        protected virtual void OnDidApplyAnimationProperties()
        {
            OnColorChanged();
            Host.SetAllDirty();
        }

        RectTransform IClippable.rectTransform => RectTransform;

        void IClippable.RecalculateClipping() => Host.RecalculateClipping();

        void IClippable.Cull(Rect clipRect, bool validRect) => Host.Cull(clipRect, validRect);

        void IClippable.SetClipRect(Rect value, bool validRect) => Host.SetClipRect(value, validRect);

        void IClippable.SetClipSoftness(Vector2 clipSoftness) => Host.SetClipSoftness(clipSoftness);

        void IMaskable.RecalculateMasking() => Host.RecalculateMasking();
    }

    public partial class CanvasVisual : global::BelraLix.IStateOwnershipContainer, global::BelraLix.IStateMemberReplay
    {
        public static class Members
        {
            public static readonly StateMember Color = StateMember.Create<CanvasVisual>(1);
            public static readonly StateMember Material = StateMember.Create<CanvasVisual>(2);
            public static readonly StateMember RaycastTarget = StateMember.Create<CanvasVisual>(3);
            public static readonly StateMember RaycastPadding = StateMember.Create<CanvasVisual>(4);
            public static readonly StateMember Maskable = StateMember.Create<CanvasVisual>(5);
        }

        public static class StateAccess
        {
            [Animatable]
            public static readonly StateAccessor<CanvasVisual, global::UnityEngine.Color> Color = new global::BelraLix.StateAccessor<CanvasVisual, global::UnityEngine.Color>(CanvasVisual.Members.Color, "color", static (owner) => owner.color, static (owner, value) => owner.__LS_Set_color(value), static (owner) => owner.ApplyColorChange(), BelraLix.PropertyValueAdapters.Get<UnityEngine.Color>());

            public static readonly StateAccessor<CanvasVisual, global::UnityEngine.Material> Material = new global::BelraLix.StateAccessor<CanvasVisual, global::UnityEngine.Material>(CanvasVisual.Members.Material, "material", static (owner) => owner.material, static (owner, value) => owner.__LS_Set_material(value), static (owner) => owner.ApplyMaterialChange(), BelraLix.PropertyValueAdapters.Get<UnityEngine.Material>());

            public static readonly StateAccessor<CanvasVisual, bool> RaycastTarget = new global::BelraLix.StateAccessor<CanvasVisual, bool>(CanvasVisual.Members.RaycastTarget, "raycastTarget", static (owner) => owner.raycastTarget, static (owner, value) => owner.__LS_Set_raycastTarget(value), static (owner) => owner.ApplyRaycastChange(), BelraLix.PropertyValueAdapters.Get<bool>());

            public static readonly StateAccessor<CanvasVisual, global::UnityEngine.Vector4> RaycastPadding = new global::BelraLix.StateAccessor<CanvasVisual, global::UnityEngine.Vector4>(CanvasVisual.Members.RaycastPadding, "raycastPadding", static (owner) => owner.raycastPadding, static (owner, value) => owner.__LS_Set_raycastPadding(value), static (owner) => owner.ApplyRaycastChange(), BelraLix.PropertyValueAdapters.Get<UnityEngine.Vector4>());

            public static readonly StateAccessor<CanvasVisual, bool> Maskable = new global::BelraLix.StateAccessor<CanvasVisual, bool>(CanvasVisual.Members.Maskable, "maskable", static (owner) => owner.maskable, static (owner, value) => owner.__LS_Set_maskable(value), static (owner) => owner.ApplyMaskableChange(), BelraLix.PropertyValueAdapters.Get<bool>());

            private static readonly StateAccessor[] __lsOwnAccess = new BelraLix.StateAccessor[]
            {
                Color,
                Material,
                RaycastTarget,
                RaycastPadding,
                Maskable
            };

            public static readonly StateAccessor[] All = __lsOwnAccess;
        }

        private void ApplyColorChange()
        {
            OnColorChanged();
        }

        private void ApplyMaterialChange()
        {
            OnMaterialChanged();
        }

        private void ApplyRaycastChange()
        {
            Host.RaycastTargetChanged();
        }

        private void ApplyMaskableChange()
        {
            Host.RecalculateClipping();
            Host.RecalculateMasking();
        }

        protected virtual void __LS_InitializeOwnedStateCore()
        {
            BelraLix.StateOwnership.Initialize(this);
        }

        protected virtual void __LS_VisitOwnedStateCore(BelraLix.IStateOwnershipVisitor visitor)
        {
        }

        protected virtual void __LS_BindStateCollectionsCore()
        {
        }

        protected virtual void __LS_ValidateDeserializedStateCore()
        {
        }

        protected virtual bool __LS_ReplayStateMemberCore(BelraLix.IStateMemberReplay source, BelraLix.StateMember member)
        {
            if (source is CanvasVisual typed)
            {
                if (member == CanvasVisual.Members.Color) { __LS_Set_color(typed.color); return true; }
                if (member == CanvasVisual.Members.Material) { __LS_Set_material(typed.material); return true; }
                if (member == CanvasVisual.Members.RaycastTarget) { __LS_Set_raycastTarget(typed.raycastTarget); return true; }
                if (member == CanvasVisual.Members.RaycastPadding) { __LS_Set_raycastPadding(typed.raycastPadding); return true; }
                if (member == CanvasVisual.Members.Maskable) { __LS_Set_maskable(typed.maskable); return true; }
            }

            return false;
        }

        void global::BelraLix.IStateOwnershipContainer.VisitOwnedState(BelraLix.IStateOwnershipVisitor visitor)
        {
            __LS_VisitOwnedStateCore(visitor);
        }

        bool global::BelraLix.IStateMemberReplay.ReplayStateMember(BelraLix.IStateMemberReplay source, BelraLix.StateMember member)
        {
            if (source == null) { throw new global::System.ArgumentNullException(nameof(source)); }
            if (!member.IsValid) { throw new global::System.ArgumentException("A generated member token is required.", nameof(member)); }
            return __LS_ReplayStateMemberCore(source, member);
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public global::UnityEngine.Color Color
        {
            get => color;
            set => __LS_Set_color(value);
        }

        private void __LS_Set_color(global::UnityEngine.Color candidate)
        {
            if (BelraLix.ValueEquality<global::UnityEngine.Color>.Same(color, candidate)) { color = candidate; return; }
            UnityEngine.Color previous = color;
            color = candidate;
            try { ApplyColorChange(); } catch (global::System.Exception original) { _ = color; color = previous; try { ApplyColorChange(); } catch (global::System.Exception rollback) { throw new global::System.AggregateException("State transition failed and its rollback also failed.", original, rollback); } throw; }
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public global::UnityEngine.Material Material
        {
            get => material;
            set => __LS_Set_material(value);
        }

        private void __LS_Set_material(global::UnityEngine.Material candidate)
        {
            if (ReferenceEquals(material, candidate)) { material = candidate; return; }
            UnityEngine.Material previous = material;
            material = candidate;
            try { ApplyMaterialChange(); } catch (global::System.Exception original) { _ = material; material = previous; try { ApplyMaterialChange(); } catch (global::System.Exception rollback) { throw new global::System.AggregateException("State transition failed and its rollback also failed.", original, rollback); } throw; }
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public bool RaycastTarget
        {
            get => raycastTarget;
            set => __LS_Set_raycastTarget(value);
        }

        private void __LS_Set_raycastTarget(bool candidate)
        {
            if (BelraLix.ValueEquality<bool>.Same(raycastTarget, candidate)) { raycastTarget = candidate; return; }
            bool previous = raycastTarget;
            raycastTarget = candidate;
            try { ApplyRaycastChange(); } catch (global::System.Exception original) { _ = raycastTarget; raycastTarget = previous; try { ApplyRaycastChange(); } catch (global::System.Exception rollback) { throw new global::System.AggregateException("State transition failed and its rollback also failed.", original, rollback); } throw; }
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public global::UnityEngine.Vector4 RaycastPadding
        {
            get => raycastPadding;
            set => __LS_Set_raycastPadding(value);
        }

        private void __LS_Set_raycastPadding(global::UnityEngine.Vector4 candidate)
        {
            if (BelraLix.ValueEquality<global::UnityEngine.Vector4>.Same(raycastPadding, candidate)) { raycastPadding = candidate; return; }
            UnityEngine.Vector4 previous = raycastPadding;
            raycastPadding = candidate;
            try { ApplyRaycastChange(); } catch (global::System.Exception original) { _ = raycastPadding; raycastPadding = previous; try { ApplyRaycastChange(); } catch (global::System.Exception rollback) { throw new global::System.AggregateException("State transition failed and its rollback also failed.", original, rollback); } throw; }
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public bool Maskable
        {
            get => maskable;
            set => __LS_Set_maskable(value);
        }

        private void __LS_Set_maskable(bool candidate)
        {
            if (BelraLix.ValueEquality<bool>.Same(maskable, candidate)) { maskable = candidate; return; }
            bool previous = maskable;
            maskable = candidate;
            try { ApplyMaskableChange(); } catch (global::System.Exception original) { _ = maskable; maskable = previous; try { ApplyMaskableChange(); } catch (global::System.Exception rollback) { throw new global::System.AggregateException("State transition failed and its rollback also failed.", original, rollback); } throw; }
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        protected void CaptureStateAfterDeserialize()
        {
            __LS_ValidateDeserializedStateCore();
            __LS_InitializeOwnedStateCore();
            __LS_BindStateCollectionsCore();
        }
        public static class PropertyAccess
        {
            public static readonly global::BelraLix.PropertyReader<CanvasVisual, global::BelraLix.CanvasHost> Host = new("Host", owner => owner.Host);

            public static readonly global::BelraLix.PropertyReader<CanvasVisual, global::UnityEngine.RectTransform> RectTransform = new("RectTransform", owner => owner.RectTransform);

            public static readonly global::BelraLix.PropertyReader<CanvasVisual, global::UnityEngine.CanvasRenderer> CanvasRenderer = new("CanvasRenderer", owner => owner.CanvasRenderer);

            public static readonly global::BelraLix.PropertyReader<CanvasVisual, global::UnityEngine.Canvas> Canvas = new("Canvas", owner => owner.Canvas);

            public static readonly global::BelraLix.PropertyReader<CanvasVisual, bool> IsVisible = new("IsVisible", owner => owner.IsVisible);

            public static readonly global::BelraLix.PropertyReader<CanvasVisual, global::UnityEngine.Material> MaterialForRendering = new("MaterialForRendering", owner => owner.MaterialForRendering);

            public static readonly global::BelraLix.PropertyReader<CanvasVisual, global::UnityEngine.Rect> DrawBounds = new("DrawBounds", owner => owner.DrawBounds);

            public static readonly global::BelraLix.PropertyReader<CanvasVisual, global::UnityEngine.Texture> MainTexture = new("MainTexture", owner => owner.MainTexture);

            public static readonly global::BelraLix.PropertyReader<CanvasVisual, global::UnityEngine.AdditionalCanvasShaderChannels> ShaderChannels = new("ShaderChannels", owner => owner.ShaderChannels);

            public static readonly global::BelraLix.PropertyReader<CanvasVisual, global::System.Threading.CancellationToken> destroyCancellationToken = new("destroyCancellationToken", owner => owner.destroyCancellationToken);

            public static readonly global::BelraLix.PropertyAccessor<CanvasVisual, bool> useGUILayout = new("useGUILayout", (owner) => owner.useGUILayout, (owner, value) => owner.useGUILayout = value, BelraLix.PropertyValueAdapters.Get<bool>());

            public static readonly global::BelraLix.PropertyReader<CanvasVisual, bool> didStart = new("didStart", owner => owner.didStart);

            public static readonly global::BelraLix.PropertyReader<CanvasVisual, bool> didAwake = new("didAwake", owner => owner.didAwake);

            public static readonly global::BelraLix.PropertyAccessor<CanvasVisual, bool> enabled = new("enabled", (owner) => owner.enabled, (owner, value) => owner.enabled = value, BelraLix.PropertyValueAdapters.Get<bool>());

            public static readonly global::BelraLix.PropertyReader<CanvasVisual, bool> isActiveAndEnabled = new("isActiveAndEnabled", owner => owner.isActiveAndEnabled);

            public static readonly global::BelraLix.PropertyReader<CanvasVisual, global::UnityEngine.Transform> transform = new("transform", owner => owner.transform);

            public static readonly global::BelraLix.PropertyReader<CanvasVisual, global::UnityEngine.TransformHandle> transformHandle = new("transformHandle", owner => owner.transformHandle);

            public static readonly global::BelraLix.PropertyReader<CanvasVisual, global::UnityEngine.GameObject> gameObject = new("gameObject", owner => owner.gameObject);

            public static readonly global::BelraLix.PropertyAccessor<CanvasVisual, string> tag = new("tag", (owner) => owner.tag, (owner, value) => owner.tag = value, BelraLix.PropertyValueAdapters.Get<string>());

            public static readonly global::BelraLix.PropertyAccessor<CanvasVisual, string> name = new("name", (owner) => owner.name, (owner, value) => owner.name = value, BelraLix.PropertyValueAdapters.Get<string>());

            public static readonly global::BelraLix.PropertyAccessor<CanvasVisual, global::UnityEngine.HideFlags> hideFlags = new("hideFlags", (owner) => owner.hideFlags, (owner, value) => owner.hideFlags = value, BelraLix.PropertyValueAdapters.Enum<global::UnityEngine.HideFlags>(static value => (long)value, static value => (global::UnityEngine.HideFlags)(int)value));

            private static readonly BelraLix.IPropertyReader[] __lsOwnProperties = new BelraLix.IPropertyReader[]
            {
                CanvasVisual.StateAccess.Color,
                CanvasVisual.StateAccess.Material,
                CanvasVisual.StateAccess.RaycastTarget,
                CanvasVisual.StateAccess.RaycastPadding,
                CanvasVisual.StateAccess.Maskable,
                Host,
                RectTransform,
                CanvasRenderer,
                Canvas,
                IsVisible,
                MaterialForRendering,
                DrawBounds,
                MainTexture,
                ShaderChannels,
                destroyCancellationToken,
                useGUILayout,
                didStart,
                didAwake,
                enabled,
                isActiveAndEnabled,
                transform,
                transformHandle,
                gameObject,
                tag,
                name,
                hideFlags
            };

            public static readonly BelraLix.IPropertyReader[] __LS_Table = __lsOwnProperties;
        }
    }
}

namespace BelraLix
{
    public abstract partial class CanvasVisual : global::BelraLix.IStateAccessSource, global::BelraLix.IPropertySource
    {
        global::BelraLix.StateAccessor[] global::BelraLix.IStateAccessSource.StateAccessors => CanvasVisual.StateAccess.All;

        global::BelraLix.StateAccessor[] global::BelraLix.IStateAccessSource.MarkedStateAccessors => global::BelraLix.StateAccessors.None;

        global::BelraLix.IPropertyReader[] global::BelraLix.IPropertySource.PropertyAccessors => CanvasVisual.PropertyAccess.__LS_Table;
    }
}
