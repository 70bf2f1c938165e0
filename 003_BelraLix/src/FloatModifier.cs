using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using UnityEngine;
#pragma warning disable

namespace BelraLix
{
	[Serializable]
	[TypeGroup("Animation", 6)]
	[TypeDescription("Smooth hovering drift.")]
	[GenerateParameters]
	public class FloatModifier : GlyphParamModifier<FloatModifier.Params>, IStateAccessSource, IPropertySource
	{
		public struct Params {
			public float amplitude;
			public float frequency;
			public float spread;
		}

		public static class Members
		{
			public static readonly StateMember Amplitude = StateMember.Create<FloatModifier>(1);
			public static readonly StateMember Frequency = StateMember.Create<FloatModifier>(2);
			public static readonly StateMember Spread = StateMember.Create<FloatModifier>(3);
		}

		public static class StateAccess
		{
			public static readonly StateAccessor<FloatModifier, float> Amplitude = new StateAccessor<FloatModifier, float>(
				Members.Amplitude, "amplitude",
				static __lsOwner => __lsOwner.amplitude,
				static (__lsOwner, __lsValue) => __lsOwner.__LS_Set_amplitude(__lsValue),
				static __lsOwner => __lsOwner.MarkParamsDirty(Members.Amplitude),
				PropertyValueAdapters.Get<float>());

			public static readonly StateAccessor<FloatModifier, float> Frequency = new StateAccessor<FloatModifier, float>(
				Members.Frequency, "frequency",
				static __lsOwner => __lsOwner.frequency,
				static (__lsOwner, __lsValue) => __lsOwner.__LS_Set_frequency(__lsValue),
				static __lsOwner => __lsOwner.MarkParamsDirty(Members.Frequency),
				PropertyValueAdapters.Get<float>());

			public static readonly StateAccessor<FloatModifier, float> Spread = new StateAccessor<FloatModifier, float>(
				Members.Spread, "spread",
				static __lsOwner => __lsOwner.spread,
				static (__lsOwner, __lsValue) => __lsOwner.__LS_Set_spread(__lsValue),
				static __lsOwner => __lsOwner.MarkParamsDirty(Members.Spread),
				PropertyValueAdapters.Get<float>());

			private static readonly StateAccessor[] __lsOwnAccess = new StateAccessor[]
			{
				Amplitude,
				Frequency,
				Spread
			};

			public static readonly StateAccessor[] All = StateArray.Concat(GlyphParamModifier<Params>.StateAccess.All, __lsOwnAccess);

			private static readonly StateAccessor[] __lsOwnMarked = new StateAccessor[]
			{
				Amplitude,
				Frequency,
				Spread
			};

			public static readonly StateAccessor[] Marked = StateArray.Concat(GlyphParamModifier<Params>.StateAccess.Marked, __lsOwnMarked);
		}

		public static class PropertyAccess
		{
			private static readonly IPropertyReader[] __lsOwnProperties = new IPropertyReader[]
			{
				StateAccess.Amplitude,
				StateAccess.Frequency,
				StateAccess.Spread
			};

			public static readonly IPropertyReader[] __LS_Table = StateArray.Concat(GlyphParamModifier<Params>.PropertyAccess.__LS_Table, __lsOwnProperties);
		}

		[Tooltip("Peak drift in pixels.")]
		[SerializeField][Parameter][Essential][StateProperty(nameof(MarkParamsDirty))] private float amplitude = 2f;
		[Tooltip("Drift direction changes per phase unit; higher values make the hovering busier.")]
		[SerializeField][Parameter][Essential][StateProperty(nameof(MarkParamsDirty))] private float frequency = 0.6f;
		[Tooltip("Noise offset between neighboring glyphs; 0 drifts them all together, higher values decouple them.")]
		[SerializeField][Parameter][StateProperty(nameof(MarkParamsDirty))] private float spread = 1.3f;

		protected override string AttributeKey => "float";

		protected override Params ResolveParams(in RangeApplyContext context)
		{
			return new Params {
				amplitude = Param.Amplitude.Resolve(this, in context),
				frequency = Param.Frequency.Resolve(this, in context),
				spread    = Param.Spread.Resolve(this, in context),
			};
		}

		protected override void OnGlyph(UniTextMeshGenerator gen, int cluster, in Params p, float phase)
		{
			float seed = phase * p.frequency + cluster * p.spread;
			float dx   = (HashNoise.ValueSigned(seed, 11)) * p.amplitude;
			float dy   = (HashNoise.ValueSigned(seed, 12)) * p.amplitude;
			gen.OffsetQuad(gen.faceBaseIdx, dx, dy);
		}

		StateAccessor[] IStateAccessSource.StateAccessors => StateAccess.All;

		StateAccessor[] IStateAccessSource.MarkedStateAccessors => StateAccess.Marked;

		IPropertyReader[] IPropertySource.PropertyAccessors => PropertyAccess.__LS_Table;

		public static class Param
		{
			[GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")]
			public static readonly ParameterDescriptor<FloatModifier, float> Amplitude = ParameterDescriptor.From<FloatModifier, float>(StateAccess.Amplitude, 0);

			[GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")]
			public static readonly ParameterDescriptor<FloatModifier, float> Frequency = ParameterDescriptor.From<FloatModifier, float>(StateAccess.Frequency, 1);

			[GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")]
			public static readonly ParameterDescriptor<FloatModifier, float> Spread = ParameterDescriptor.From<FloatModifier, float>(StateAccess.Spread, 2);

			[GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")]
			public static readonly ParameterDescriptorSet All = new ParameterDescriptorSet(typeof(FloatModifier), 3, GlyphParamModifier<Params>.Param.All, Amplitude, Frequency, Spread);
		}

		[GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")]
		protected internal override ParameterDescriptorSet Descriptors => Param.All;

		[GeneratedCode("BelraLix.StateCodeGen", "1.0")]
		public float Amplitude {
			get => this.amplitude;
			set => __LS_Set_amplitude(value);
		}

		private void __LS_Set_amplitude(float candidate)
		{
			if (this.amplitude.Equals(candidate)) {
				this.amplitude = candidate;
				return;
			}
			var __lsPreviousValue = this.amplitude;
			this.amplitude = candidate;
			try {
				MarkParamsDirty(Members.Amplitude);
				return;
			}
			catch (System.Exception __lsFailure) {
				_ = this.amplitude;
				this.amplitude = __lsPreviousValue;
				try {
					MarkParamsDirty(Members.Amplitude);
				}
				catch (System.Exception __lsRollbackFailure) {
					throw new System.AggregateException("State transition failed and its rollback also failed.", __lsFailure, __lsRollbackFailure);
				}
				throw;
			}
		}

		[GeneratedCode("BelraLix.StateCodeGen", "1.0")]
		public float Frequency {
			get => this.frequency;
			set => __LS_Set_frequency(value);
		}

		private void __LS_Set_frequency(float candidate)
		{
			if (this.frequency.Equals(candidate)) {
				this.frequency = candidate;
				return;
			}
			var __lsPreviousValue = this.frequency;
			this.frequency = candidate;
			try {
				MarkParamsDirty(Members.Frequency);
				return;
			}
			catch (System.Exception __lsFailure) {
				_ = this.frequency;
				this.frequency = __lsPreviousValue;
				try {
					MarkParamsDirty(Members.Frequency);
				}
				catch (System.Exception __lsRollbackFailure) {
					throw new System.AggregateException("State transition failed and its rollback also failed.", __lsFailure, __lsRollbackFailure);
				}
				throw;
			}
		}

		[GeneratedCode("BelraLix.StateCodeGen", "1.0")]
		public float Spread {
			get => this.spread;
			set => __LS_Set_spread(value);
		}

		private void __LS_Set_spread(float candidate)
		{
			if (this.spread.Equals(candidate)) {
				this.spread = candidate;
				return;
			}
			var __lsPreviousValue = this.spread;
			this.spread = candidate;
			try {
				MarkParamsDirty(Members.Spread);
				return;
			}
			catch (System.Exception __lsFailure) {
				_ = this.spread;
				this.spread = __lsPreviousValue;
				try {
					MarkParamsDirty(Members.Spread);
				}
				catch (System.Exception __lsRollbackFailure) {
					throw new System.AggregateException("State transition failed and its rollback also failed.", __lsFailure, __lsRollbackFailure);
				}
				throw;
			}
		}

		protected override void __LS_InitializeOwnedStateCore()
		{
			StateOwnership.Initialize(this);
		}

		protected override void __LS_VisitOwnedStateCore(IStateOwnershipVisitor visitor)
		{
			base.__LS_VisitOwnedStateCore(visitor);
		}

		protected override void __LS_BindStateCollectionsCore()
		{
			base.__LS_BindStateCollectionsCore();
		}

		protected override void __LS_ValidateDeserializedStateCore()
		{
			base.__LS_ValidateDeserializedStateCore();
		}

		protected override bool __LS_ReplayStateMemberCore(IStateMemberReplay source, StateMember member)
		{
			if (source is FloatModifier __lsTypedSource) {
				if (member == Members.Amplitude) {
					__LS_Set_amplitude(__lsTypedSource.amplitude);
					return true;
				}
				if (member == Members.Frequency) {
					__LS_Set_frequency(__lsTypedSource.frequency);
					return true;
				}
				if (member == Members.Spread) {
					__LS_Set_spread(__lsTypedSource.spread);
					return true;
				}
			}
			return base.__LS_ReplayStateMemberCore(source, member);
		}

		protected override BaseModifier __LS_CreateStateCopyCore()
		{
			return new FloatModifier();
		}

		protected override void __LS_CopyStateCore(object source, StateCopyContext context)
		{
			base.__LS_CopyStateCore(source, context);
			var __lsTypedSource = (FloatModifier)source;
			this.amplitude = __lsTypedSource.amplitude;
			this.frequency = __lsTypedSource.frequency;
			this.spread = __lsTypedSource.spread;
		}

		protected override void __LS_ReplayStateCore(object source, StateCopyContext context)
		{
			base.__LS_ReplayStateCore(source, context);
			var __lsTypedSource = (FloatModifier)source;
			__LS_Set_amplitude(__lsTypedSource.amplitude);
			__LS_Set_frequency(__lsTypedSource.frequency);
			__LS_Set_spread(__lsTypedSource.spread);
		}

		protected internal void __LS_CaptureValueSnapshot(ref __LS_ValueSnapshot snapshot)
		{
			snapshot.value = this;
			base.__LS_CaptureValueSnapshot(ref snapshot.baseState);
			snapshot.state_amplitude = this.amplitude;
			snapshot.state_frequency = this.frequency;
			snapshot.state_spread = this.spread;
		}

		protected internal void __LS_RestoreValueSnapshot(in __LS_ValueSnapshot snapshot)
		{
			base.__LS_RestoreValueSnapshot(in snapshot.baseState);
			this.amplitude = snapshot.state_amplitude;
			this.frequency = snapshot.state_frequency;
			this.spread = snapshot.state_spread;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public struct __LS_ValueSnapshot {
			internal FloatModifier value;
			internal GlyphParamModifier<Params>.__LS_ValueSnapshot baseState;
			internal float state_amplitude;
			internal float state_frequency;
			internal float state_spread;

			public bool StateEquals(FloatModifier current)
			{
				if (current == null) {
					return value == null;
				}
				if (value == null) {
					return false;
				}
				if (!ReferenceEquals(value, current)) {
					return false;
				}
				if (!baseState.StateEquals(current)) {
					return false;
				}
				if (!state_amplitude.Equals(current.amplitude)) {
					return false;
				}
				if (!state_frequency.Equals(current.frequency)) {
					return false;
				}
				if (!state_spread.Equals(current.spread)) {
					return false;
				}
				return true;

			}

			public bool StateEquals(in __LS_ValueSnapshot current)
			{
				if ((value == null) != (current.value == null)) {
					return false;
				}
				if (value == null) {
					return true;
				}
				if (!ReferenceEquals(value, current.value)) {
					return false;
				}
				if (!baseState.StateEquals(in current.baseState)) {
					return false;
				}
				if (!state_amplitude.Equals(current.state_amplitude)) {
					return false;
				}
				if (!state_frequency.Equals(current.state_frequency)) {
					return false;
				}
				if (!state_spread.Equals(current.state_spread)) {
					return false;
				}
				return true;

			}

			public FloatModifier Restore()
			{
				if (value == null) {
					return null;
				}
				value.__LS_RestoreValueSnapshot(in this);
				value.__LS_BindStateCollectionsCore();
				return value;
			}

			public void CopyFrom(in __LS_ValueSnapshot source)
			{
				if (source.value == null) {
					this = default;
					return;
				}
				value = source.value;
				baseState.CopyFrom(in source.baseState);
				state_amplitude = source.state_amplitude;
				state_frequency = source.state_frequency;
				state_spread = source.state_spread;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public readonly struct __LS_ValueSnapshotStrategy : IStateCollectionElementSnapshot<FloatModifier, __LS_ValueSnapshot>
		{
			public void Capture(FloatModifier value, ref __LS_ValueSnapshot snapshot)
			{
				if (value == null) {
					snapshot = default;
					return;
				}
				value.__LS_CaptureValueSnapshot(ref snapshot);
			}

			void IStateCollectionElementSnapshot<FloatModifier, __LS_ValueSnapshot>.CopySnapshot(in __LS_ValueSnapshot source, ref __LS_ValueSnapshot destination)
			{
				CopySnapshot(in source, ref destination);
			}

			public void CopySnapshot(in __LS_ValueSnapshot source, ref __LS_ValueSnapshot destination)
			{
				destination.CopyFrom(in source);
			}

			bool IStateCollectionElementSnapshot<FloatModifier, __LS_ValueSnapshot>.StateEquals(FloatModifier value, in __LS_ValueSnapshot snapshot)
			{
				return StateEquals(value, in snapshot);
			}

			public bool StateEquals(FloatModifier value, in __LS_ValueSnapshot snapshot)
			{
				var __lsValueSnapshot = snapshot;
				return __lsValueSnapshot.StateEquals(value);
			}

			bool IStateCollectionElementSnapshot<FloatModifier, __LS_ValueSnapshot>.SnapshotEquals(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current)
			{
				return SnapshotEquals(in previous, in current);
			}

			public bool SnapshotEquals(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current)
			{
				var __lsValueSnapshot = previous;
				return __lsValueSnapshot.StateEquals(in current);
			}

			bool IStateCollectionElementSnapshot<FloatModifier, __LS_ValueSnapshot>.SnapshotValuesEqual(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current)
			{
				return SnapshotValuesEqual(in previous, in current);
			}

			public bool SnapshotValuesEqual(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current)
			{
				return __LS_ValueEquals(previous.value, current.value);
			}

			FloatModifier IStateCollectionElementSnapshot<FloatModifier, __LS_ValueSnapshot>.Restore(in __LS_ValueSnapshot snapshot)
			{
				return Restore(in snapshot);
			}

			public FloatModifier Restore(in __LS_ValueSnapshot snapshot)
			{
				var __lsValueSnapshot = snapshot;
				return __lsValueSnapshot.Restore();
			}

			FloatModifier IStateCollectionElementSnapshot<FloatModifier, __LS_ValueSnapshot>.SnapshotValue(in __LS_ValueSnapshot snapshot)
			{
				return SnapshotValue(in snapshot);
			}

			public FloatModifier SnapshotValue(in __LS_ValueSnapshot snapshot)
			{
				return snapshot.value;
			}

			public bool ValuesEqual(FloatModifier previous, FloatModifier current)
			{
				return __LS_ValueEquals(previous, current);
			}
		}

		internal static bool __LS_ValueEquals(FloatModifier previous, FloatModifier current)
		{
			return ReferenceEquals(previous, current);
		}
	}
}
