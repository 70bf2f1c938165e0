using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using BelraLix;
using UnityEngine;

namespace BelraLix {

/// <summary>
/// A glyph is corrupted on arrival — a cyan or magenta tint, positional jitter and a horizontal shear — and then
/// locks cleanly into the text, a digital-signal retune.
/// </summary>
/// <remarks>
/// The corruption is deterministic in the glyph ordinal and a re-roll epoch derived from its progress, rather
/// than random per frame, so halting playback renders the same glitch the animation passed through instead of
/// shimmering. Every term — the positional jitter, the shear, the tint and the opacity noise — is scaled by
/// (1 − progress), so all of it is gone by the time the glyph settles.
/// </remarks>
[Serializable]
[TypeGroup("Expressive", 4)]
[TypeDescription("Glitches glyphs through chromatic jitter and shear.")]
public sealed class GlitchRevealHandler : RevealHandler, IStateAccessSource, IPropertySource {
	private static readonly Color32 cyan = new Color32(0, 255, 255, 255);
	private static readonly Color32 magenta = new Color32(255, 0, 255, 255);

	/// <summary>Peak positional jitter in pixels, mostly horizontal, fading out as the glyph settles.
	/// </summary>
	[Tooltip("Peak positional jitter in pixels, mostly horizontal, fading out as the glyph settles.")] [StateProperty] [SerializeField] private float amplitude = 7f;

	/// <summary>Peak horizontal slant; 1 leans the glyph 45 degrees, fading out as it settles.</summary>
	[Tooltip("Peak horizontal slant; 1 leans the glyph 45 degrees, fading out as it settles.")] [StateProperty] [SerializeField] private float shear = 0.3f;

	/// <summary>How strongly the glyph's opacity flickers while it appears, 0 none to 1 full.</summary>
	[Tooltip("How strongly the glyph's opacity flickers while it appears, 0 none to 1 full.")] [Range(0f, 1f)] [StateProperty] [SerializeField] private float flicker = 0.7f;

	/// <summary>How many times the corruption re-rolls while one glyph appears.</summary>
	[Tooltip("How many times the corruption re-rolls while one glyph appears.")] [Min(1f)] [StateProperty] [SerializeField] private float frequency = 12f;

	public GlitchRevealHandler() { }

	/// <summary>Peak positional jitter in pixels, mostly horizontal, fading out as the glyph settles.</summary>
	[GeneratedCode("BelraLix.StateCodeGen", "1.0")]
	public float Amplitude {
		get => amplitude;
		set => __LS_Set_amplitude(value);
	}

	private void __LS_Set_amplitude(float value) {
		if (amplitude.Equals(value)) {
			amplitude = value;
			return;
		}
		float __lsPrevious = amplitude;
		amplitude = value;
		try {
			PublishStateChange(Members.Amplitude);
		}
		catch (Exception __lsFailure) {
			_ = amplitude;
			amplitude = __lsPrevious;
			try {
				PublishStateChange(Members.Amplitude);
			}
			catch (Exception __lsRollbackFailure) {
				throw new AggregateException("State transition failed and its rollback also failed.", __lsFailure, __lsRollbackFailure);
			}
			throw;
		}
	}

	/// <summary>Peak horizontal slant; 1 leans the glyph 45 degrees, fading out as it settles.</summary>
	[GeneratedCode("BelraLix.StateCodeGen", "1.0")]
	public float Shear {
		get => shear;
		set => __LS_Set_shear(value);
	}

	private void __LS_Set_shear(float value) {
		if (shear.Equals(value)) {
			shear = value;
			return;
		}
		float __lsPrevious = shear;
		shear = value;
		try {
			PublishStateChange(Members.Shear);
		}
		catch (Exception __lsFailure) {
			_ = shear;
			shear = __lsPrevious;
			try {
				PublishStateChange(Members.Shear);
			}
			catch (Exception __lsRollbackFailure) {
				throw new AggregateException("State transition failed and its rollback also failed.", __lsFailure, __lsRollbackFailure);
			}
			throw;
		}
	}

	/// <summary>How strongly the glyph's opacity flickers while it appears, 0 none to 1 full.</summary>
	[GeneratedCode("BelraLix.StateCodeGen", "1.0")]
	public float Flicker {
		get => flicker;
		set => __LS_Set_flicker(value);
	}

	private void __LS_Set_flicker(float value) {
		if (flicker.Equals(value)) {
			flicker = value;
			return;
		}
		float __lsPrevious = flicker;
		flicker = value;
		try {
			PublishStateChange(Members.Flicker);
		}
		catch (Exception __lsFailure) {
			_ = flicker;
			flicker = __lsPrevious;
			try {
				PublishStateChange(Members.Flicker);
			}
			catch (Exception __lsRollbackFailure) {
				throw new AggregateException("State transition failed and its rollback also failed.", __lsFailure, __lsRollbackFailure);
			}
			throw;
		}
	}

	/// <summary>How many times the corruption re-rolls while one glyph appears.</summary>
	[GeneratedCode("BelraLix.StateCodeGen", "1.0")]
	public float Frequency {
		get => frequency;
		set => __LS_Set_frequency(value);
	}

	private void __LS_Set_frequency(float value) {
		if (frequency.Equals(value)) {
			frequency = value;
			return;
		}
		float __lsPrevious = frequency;
		frequency = value;
		try {
			PublishStateChange(Members.Frequency);
		}
		catch (Exception __lsFailure) {
			_ = frequency;
			frequency = __lsPrevious;
			try {
				PublishStateChange(Members.Frequency);
			}
			catch (Exception __lsRollbackFailure) {
				throw new AggregateException("State transition failed and its rollback also failed.", __lsFailure, __lsRollbackFailure);
			}
			throw;
		}
	}

	/// <summary>State-member identifiers owned by this state type and its base handlers.</summary>
	public static class Members {
		public static readonly StateMember Amplitude = StateMember.Create<GlitchRevealHandler>(1);
		public static readonly StateMember Shear = StateMember.Create<GlitchRevealHandler>(2);
		public static readonly StateMember Flicker = StateMember.Create<GlitchRevealHandler>(3);
		public static readonly StateMember Frequency = StateMember.Create<GlitchRevealHandler>(4);
	}

	/// <summary>Typed runtime accessors for this state type and its base handlers.</summary>
	public static class StateAccess {
		public static readonly StateAccessor<GlitchRevealHandler, float> Amplitude = new StateAccessor<GlitchRevealHandler, float>(GlitchRevealHandler.Members.Amplitude, "amplitude", static (__lsOwner) => __lsOwner.amplitude, static (__lsOwner, __lsValue) => __lsOwner.__LS_Set_amplitude(__lsValue), null, PropertyValueAdapters.Get<float>());
		public static readonly StateAccessor<GlitchRevealHandler, float> Shear = new StateAccessor<GlitchRevealHandler, float>(GlitchRevealHandler.Members.Shear, "shear", static (__lsOwner) => __lsOwner.shear, static (__lsOwner, __lsValue) => __lsOwner.__LS_Set_shear(__lsValue), null, PropertyValueAdapters.Get<float>());
		public static readonly StateAccessor<GlitchRevealHandler, float> Flicker = new StateAccessor<GlitchRevealHandler, float>(GlitchRevealHandler.Members.Flicker, "flicker", static (__lsOwner) => __lsOwner.flicker, static (__lsOwner, __lsValue) => __lsOwner.__LS_Set_flicker(__lsValue), null, PropertyValueAdapters.Get<float>());
		public static readonly StateAccessor<GlitchRevealHandler, float> Frequency = new StateAccessor<GlitchRevealHandler, float>(GlitchRevealHandler.Members.Frequency, "frequency", static (__lsOwner) => __lsOwner.frequency, static (__lsOwner, __lsValue) => __lsOwner.__LS_Set_frequency(__lsValue), null, PropertyValueAdapters.Get<float>());
		private static readonly StateAccessor[] __lsOwnAccess = new StateAccessor[] { Amplitude, Shear, Flicker, Frequency };
		public static readonly StateAccessor[] All = StateArray.Concat(RevealHandler.StateAccess.All, __lsOwnAccess);
		private static readonly StateAccessor[] __lsOwnMarked = StateAccessors.None;
		public static readonly StateAccessor[] Marked = StateArray.Concat(RevealHandler.StateAccess.Marked, __lsOwnMarked);
	}

	/// <summary>Typed reflection-free property readers for editors and tools.</summary>
	public static class PropertyAccess {
		private static readonly IPropertyReader[] __lsOwnProperties = new IPropertyReader[] { StateAccess.Amplitude, StateAccess.Shear, StateAccess.Flicker, StateAccess.Frequency };
		public static readonly IPropertyReader[] __LS_Table = StateArray.Concat(RevealHandler.PropertyAccess.__LS_Table, __lsOwnProperties);
	}

	/// <summary>Captures state owned by this type without creating a graph snapshot.</summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public struct __LS_ValueSnapshot {
		internal GlitchRevealHandler value;
		internal RevealHandler.__LS_ValueSnapshot baseState;
		internal float state_amplitude;
		internal float state_shear;
		internal float state_flicker;
		internal float state_frequency;

		/// <summary>Returns whether this snapshot has the same logical state as current.</summary>
		/// <param name="current">The current state to compare.</param>
		public bool StateEquals(GlitchRevealHandler current) {
			if (current is null) return value is null;
			if (value is null) return false;
			if (!ReferenceEquals(value, current)) return false;
			if (!baseState.StateEquals(current)) return false;
			if (!state_amplitude.Equals(current.amplitude)) return false;
			if (!state_shear.Equals(current.shear)) return false;
			if (!state_flicker.Equals(current.flicker)) return false;
			if (!state_frequency.Equals(current.frequency)) return false;
			return true;
		}

		/// <summary>Returns whether this snapshot has the same logical state as current.</summary>
		/// <param name="current">The current state to compare.</param>
		public bool StateEquals(in __LS_ValueSnapshot current) {
			if (value is null != current.value is null) return false;
			if (value is null) return true;
			if (!ReferenceEquals(value, current.value)) return false;
			if (!baseState.StateEquals(in current.baseState)) return false;
			if (!state_amplitude.Equals(current.state_amplitude)) return false;
			if (!state_shear.Equals(current.state_shear)) return false;
			if (!state_flicker.Equals(current.state_flicker)) return false;
			if (!state_frequency.Equals(current.state_frequency)) return false;
			return true;
		}

		/// <summary>Restores the captured state owned by this type.</summary>
		public GlitchRevealHandler Restore() {
			if (value is null) return null;
			value.__LS_RestoreValueSnapshot(in this);
			value.__LS_BindStateCollectionsCore();
			return value;
		}

		/// <summary>Copies source into this owned snapshot without creating a nested snapshot.</summary>
		/// <param name="source">The source snapshot to copy.</param>
		public void CopyFrom(in __LS_ValueSnapshot source) {
			if (source.value is null) {
				this = default;
				return;
			}
			value = source.value;
			baseState.CopyFrom(in source.baseState);
			state_amplitude = source.state_amplitude;
			state_shear = source.state_shear;
			state_flicker = source.state_flicker;
			state_frequency = source.state_frequency;
		}
	}

	/// <summary>Snapshot adapter for collections containing <see cref="GlitchRevealHandler"/> values.</summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public readonly struct __LS_ValueSnapshotStrategy : IStateCollectionElementSnapshot<GlitchRevealHandler, __LS_ValueSnapshot> {
		/// <summary>Captures value into snapshot.</summary>
		/// <param name="value">The value being captured or restored.</param>
		/// <param name="snapshot">The snapshot being captured, copied, restored, or compared.</param>
		public void Capture(GlitchRevealHandler value, ref __LS_ValueSnapshot snapshot) {
			if (value is null) {
				snapshot = default;
				return;
			}
			value.__LS_CaptureValueSnapshot(ref snapshot);
		}

		/// <summary>Copies source into destination without creating a nested snapshot.</summary>
		/// <param name="source">The source snapshot to copy.</param>
		/// <param name="destination">The destination snapshot to copy into.</param>
		public void CopySnapshot(in __LS_ValueSnapshot source, ref __LS_ValueSnapshot destination) {
			destination.CopyFrom(in source);
		}

		/// <summary>Returns whether value has the same logical state as snapshot.</summary>
		/// <param name="value">The value being captured or restored.</param>
		/// <param name="snapshot">The snapshot being captured, copied, restored, or compared.</param>
		public bool StateEquals(GlitchRevealHandler value, in __LS_ValueSnapshot snapshot) {
			__LS_ValueSnapshot owned = snapshot;
			return owned.StateEquals(value);
		}

		/// <summary>Returns whether previous and current snapshots describe the same logical state.</summary>
		/// <param name="previous">The previous snapshot or value to compare.</param>
		/// <param name="current">The current state to compare.</param>
		public bool SnapshotEquals(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current) {
			__LS_ValueSnapshot owned = previous;
			return owned.StateEquals(in current);
		}

		/// <summary>Returns whether previous and current snapshots contain the same collection value.</summary>
		/// <param name="previous">The previous snapshot or value to compare.</param>
		/// <param name="current">The current state to compare.</param>
		public bool SnapshotValuesEqual(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current) {
			return __LS_ValueEquals(previous.value, current.value);
		}

		/// <summary>Restores snapshot and returns the restored collection value.</summary>
		/// <param name="snapshot">The snapshot being captured, copied, restored, or compared.</param>
		public GlitchRevealHandler Restore(in __LS_ValueSnapshot snapshot) {
			__LS_ValueSnapshot owned = snapshot;
			return owned.Restore();
		}

		/// <summary>Returns the collection value represented by snapshot.</summary>
		/// <param name="snapshot">The snapshot being captured, copied, restored, or compared.</param>
		public GlitchRevealHandler SnapshotValue(in __LS_ValueSnapshot snapshot) {
			return snapshot.value;
		}

		/// <summary>Returns whether two collection values are the same collection instance.</summary>
		/// <param name="previous">The previous snapshot or value to compare.</param>
		/// <param name="current">The current state to compare.</param>
		public bool ValuesEqual(GlitchRevealHandler previous, GlitchRevealHandler current) {
			return __LS_ValueEquals(previous, current);
		}

		void IStateCollectionElementSnapshot<GlitchRevealHandler, __LS_ValueSnapshot>.CopySnapshot(in __LS_ValueSnapshot source, ref __LS_ValueSnapshot destination) {
			CopySnapshot(in source, ref destination);
		}

		bool IStateCollectionElementSnapshot<GlitchRevealHandler, __LS_ValueSnapshot>.StateEquals(GlitchRevealHandler value, in __LS_ValueSnapshot snapshot) {
			return StateEquals(value, in snapshot);
		}

		bool IStateCollectionElementSnapshot<GlitchRevealHandler, __LS_ValueSnapshot>.SnapshotEquals(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current) {
			return SnapshotEquals(in previous, in current);
		}

		bool IStateCollectionElementSnapshot<GlitchRevealHandler, __LS_ValueSnapshot>.SnapshotValuesEqual(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current) {
			return SnapshotValuesEqual(in previous, in current);
		}

		GlitchRevealHandler IStateCollectionElementSnapshot<GlitchRevealHandler, __LS_ValueSnapshot>.Restore(in __LS_ValueSnapshot snapshot) {
			return Restore(in snapshot);
		}

		GlitchRevealHandler IStateCollectionElementSnapshot<GlitchRevealHandler, __LS_ValueSnapshot>.SnapshotValue(in __LS_ValueSnapshot snapshot) {
			return SnapshotValue(in snapshot);
		}
	}

	internal void __LS_CaptureValueSnapshot(ref __LS_ValueSnapshot snapshot) {
		snapshot.value = this;
		base.__LS_CaptureValueSnapshot(ref snapshot.baseState);
		snapshot.state_amplitude = amplitude;
		snapshot.state_shear = shear;
		snapshot.state_flicker = flicker;
		snapshot.state_frequency = frequency;
	}

	internal void __LS_RestoreValueSnapshot(in __LS_ValueSnapshot snapshot) {
		base.__LS_RestoreValueSnapshot(in snapshot.baseState);
		amplitude = snapshot.state_amplitude;
		shear = snapshot.state_shear;
		flicker = snapshot.state_flicker;
		frequency = snapshot.state_frequency;
	}

	internal static bool __LS_ValueEquals(GlitchRevealHandler previous, GlitchRevealHandler current) {
		return ReferenceEquals(previous, current);
	}

	protected override void __LS_InitializeOwnedStateCore() {
		StateOwnership.Initialize(this);
	}

	protected override void __LS_VisitOwnedStateCore(IStateOwnershipVisitor visitor) {
		base.__LS_VisitOwnedStateCore(visitor);
	}

	protected override void __LS_BindStateCollectionsCore() {
		base.__LS_BindStateCollectionsCore();
	}

	protected override void __LS_ValidateDeserializedStateCore() {
		base.__LS_ValidateDeserializedStateCore();
	}

	protected override bool __LS_ReplayStateMemberCore(IStateMemberReplay source, StateMember member) {
		if (source is GlitchRevealHandler __lsSource) {
			if (member == Members.Amplitude) {
				__LS_Set_amplitude(__lsSource.amplitude);
				return true;
			}
			if (member == Members.Shear) {
				__LS_Set_shear(__lsSource.shear);
				return true;
			}
			if (member == Members.Flicker) {
				__LS_Set_flicker(__lsSource.flicker);
				return true;
			}
			if (member == Members.Frequency) {
				__LS_Set_frequency(__lsSource.frequency);
				return true;
			}
		}
		return base.__LS_ReplayStateMemberCore(source, member);
	}

	protected override RevealHandler __LS_CreateStateCopyCore() {
		return new GlitchRevealHandler();
	}

	protected override void __LS_CopyStateCore(object source, StateCopyContext context) {
		base.__LS_CopyStateCore(source, context);
		var __lsSource = (GlitchRevealHandler)source;
		amplitude = __lsSource.amplitude;
		shear = __lsSource.shear;
		flicker = __lsSource.flicker;
		frequency = __lsSource.frequency;
	}

	protected override void __LS_ReplayStateCore(object source, StateCopyContext context) {
		base.__LS_ReplayStateCore(source, context);
		var __lsSource = (GlitchRevealHandler)source;
		__LS_Set_amplitude(__lsSource.amplitude);
		__LS_Set_shear(__lsSource.shear);
		__LS_Set_flicker(__lsSource.flicker);
		__LS_Set_frequency(__lsSource.frequency);
	}

	StateAccessor[] IStateAccessSource.StateAccessors =>
		StateAccess.All;

	StateAccessor[] IStateAccessSource.MarkedStateAccessors =>
		StateAccess.Marked;

	/// <summary>Returns the reflection-free state readers exposed by this object.</summary>
	IPropertyReader[] IPropertySource.PropertyAccessors => PropertyAccess.__LS_Table;

	public override void Apply(in RevealGlyphInfo info) {
		float progress = info.Progress;
		float remaining = 1f - progress;

		// Each term is scaled by remaining, so the corruption recedes by construction instead of by tuning.
		int epoch = Mathf.FloorToInt(progress * frequency);
		ApplyOffset(in info, HashNoise.HashSigned(info.ordinal, epoch, 1) * amplitude * remaining,
					HashNoise.HashSigned(info.ordinal, epoch, 2) * amplitude * 0.25f * remaining);
		ApplySkewX(in info, HashNoise.HashSigned(info.ordinal, epoch, 3) * shear * remaining, new Vector2(0.5f, 0.5f));

		// Chromatic tint: cyan or magenta per epoch, fading as the glyph settles.
		ApplyTint(in info, HashNoise.Hash01(info.ordinal, epoch, 4) < .5f ? cyan : magenta, remaining * .8f);

		// Flicker.
		float opacity = progress + HashNoise.HashSigned(info.ordinal, epoch, 5) * flicker * remaining;
		ApplyFade(in info, opacity);
	}
}
}
