using System;
using UnityEngine;

namespace BelraLix
{
	/// <summary>
	/// Ordered steps tried when laid-out content exceeds its layout rect. Each step maps a
	/// fraction t in [0,1] to a style adjustment: t = 0 is the base style (no change), t = 1 the
	/// fully fitted state.
	/// </summary>
	[Serializable]
	[StateHierarchy]
	[StateSource]
	public abstract class FitStep : IStateChangeSource
	{
		/// <summary>Folds one knob's budget contribution in at fraction t.</summary>
		internal abstract void Apply(ref FitBudgets budgets, float fraction);

		/// <summary>
		/// field: targets the event's backing field, so subscribed handlers are not serialized with
		/// the step.
		/// </summary>
		[field: NonSerialized]
		public event StateChangedHandler Changed;

		protected void PublishStateChange(StateMember member)
		{
			var change = new StateChange(member);
			PublishStateChange(this, in change);
		}

		/// <summary>
		/// Does nothing when there are no subscribers.
		/// </summary>
		protected void PublishStateChange(IStateChangeSource source, in StateChange change) =>
			Changed?.Invoke(source, in change);
	}

	/// <summary>
	/// Letter-spacing reduction.
	/// </summary>
	[Serializable]
	[TypeDescription("Tightens letter spacing before the font size shrinks.")]
	public sealed class TrackingFitStep : FitStep
	{
		[SerializeField, StateProperty]
		[Range(0f, 0.1f)]
		[Tooltip("Maximum letter-spacing reduction, in em.")]
		private float maxCompression = 0.02f;

		/// <summary>
		/// Negative tightens the spacing; the default 0.02 at fraction 0.5 gives -0.01 em. This
		/// assigns rather than adds, replacing any earlier trackingEm.
		/// </summary>
		internal override void Apply(ref FitBudgets budgets, float fraction) =>
			budgets.trackingEm = -maxCompression * fraction;
	}
}
