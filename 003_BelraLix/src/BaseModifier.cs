using System;

namespace BelraLix
{
    /// <summary>
    /// A text effect that markup turns on over ranges of a text: a style pairs a parse rule with
    /// the modifiers its ranges get. The text enables a modifier (<see cref="OnEnable"/>) when it
    /// takes it up, calls <see cref="BeforeApply"/> before every pass and <see cref="OnApply"/>
    /// for each range, and disables it when it lets it go. A change of a setting marks what it
    /// affects dirty.
    /// </summary>
    [Serializable]
    [StateHierarchy]
    public abstract partial class BaseModifier
    {
        /// <summary>The text the modifier works on while enabled.</summary>
        [NonSerialized] protected internal UniText uniText;
        /// <summary>The text's buffers while enabled.</summary>
        [NonSerialized] protected internal UniTextBuffers buffers;

        public bool IsInitialized => uniText != null;

        /// <summary>True while the modifier is edited in an inspector rather than run by a text.</summary>
        public bool IsAuthoring { get; private set; }

        /// <summary>The modifier's parameters that markup can set per range, null for none.</summary>
        protected internal virtual ParameterDescriptorSet Descriptors => null;

        internal void Enable(UniText owner)
        {
            if (uniText == owner) return;
            if (uniText != null) Disable();
            uniText = owner;
            buffers = owner.Buffers;
            OnEnable();
        }

        internal void Disable()
        {
            if (uniText == null) return;
            try { OnDisable(); }
            finally
            {
                uniText = null;
                buffers = null;
            }
        }

        internal void Destroy()
        {
            Disable();
            OnDestroy();
        }

        internal void RunBeforeApply() => BeforeApply();

        internal void Apply(in RangeApplyContext context) => OnApply(in context);

        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        /// <summary>Runs once per pass before the ranges are applied.</summary>
        protected virtual void BeforeApply()
        {
        }

        protected abstract void OnApply(in RangeApplyContext context);

        /// <summary>Makes what the mesh pass reads safe to read from worker threads.</summary>
        protected internal virtual void PrepareForParallel()
        {
        }

        /// <summary>Marks the authoring view for a refresh after a setting changed in an inspector.</summary>
        protected void RefreshAuthoring()
        {
            IsAuthoring = true;
            uniText?.SetDirty(UniTextDirty.Text);
        }

        protected void MarkMeshDirty(StateMember member) => uniText?.SetDirty(UniTextDirty.Mesh);

        protected void MarkPositionsDirty(StateMember member) => uniText?.SetDirty(UniTextDirty.Positions);

        protected void MarkLayoutDirty(StateMember member) => uniText?.SetDirty(UniTextDirty.Layout);

        protected void MarkTextDirty(StateMember member) => uniText?.SetDirty(UniTextDirty.Text);
    }
}
