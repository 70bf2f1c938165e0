using System;
using UnityEngine;

namespace BelraLix
{
	/// <summary>
	/// Lays the baseline along a previewable height profile.
	/// </summary>
	[Serializable]
	[TypeGroup("Layout", 2)]
	[TypeDescription("Bends the baseline into an authored curve.")]
	[GenerateParameters]
	public sealed partial class CurveModifier : BaselineCurveModifier<float, CurveModifier.Bend>
	{
		[Tooltip("What the full height of the curve is worth, in pixels. Negative bends the text the other way, 0 leaves it straight.")]
		[SerializeField, Parameter, Essential] [StateProperty(nameof(MarkMeshDirty))]
		private float height = 40;

		[Tooltip("Shape the baseline takes across its span, from its start to its end.")]
		[StateProperty(nameof(MarkMeshDirty))]
		[SerializeField]
		private Ease curve = EaseProfiles.Bulge;

		[Tooltip("What the curve is stretched across. Range fits it to the text it bends, so shorter text takes the same shape squeezed. Box fits it to the text's box, so text of any length rides the part of the curve under it.")]
		[SerializeField] [StateProperty(nameof(MarkMeshDirty))]
		private CurveSpan span;

		public Rect Frame => frame;

		[NonSerialized] float originX;
		[NonSerialized] float inverseWidth;
		[NonSerialized] float resolvedHeight;
		[NonSerialized] Rect frame;

		protected override string AttributeKey => "curve";

		protected override float ResolveShape(in RangeApplyContext context)
		{
			return Param.Height.Resolve(this, in context);
		}

		protected override bool Bends(in float shape)
		{
			return shape != 0;
		}

		protected override void BeginPrepare()
		{
			// Cleared so Frame stays zero when no range sets it.
			frame = Rect.zero;
		}

		protected override bool BeginRange(in float shape, in BaselineExtent extent)
		{
			// Box spans the curve from 0 across the text box's width; Range spans the measured
			// text only.
			bool box = span == CurveSpan.Box;
			float originX = box ? 0 : extent.MinX;
			float width = box ? uniText.MeshGenerator.RectOffset.width : extent.Width;

			// A zero or negative width bends nothing, and returning here keeps the division below
			// from seeing zero.
			if (width <= 0) return false;

			this.originX = originX;
			inverseWidth = 1 / width;
			resolvedHeight = shape;

			frame = new Rect(originX, extent.FirstBaseline, width, shape);
			return true;
		}

		protected override Bend AddLine(float top)
		{
			// The top is not used, so every line of a range gets the same bend.
			return new Bend { originX = originX, inverseWidth = inverseWidth, height = resolvedHeight };
		}

		protected override void Place(in Bend line, float x, float baselineY, out Vector2 position, out Vector2 tangent)
		{
			// 0 at the start of the span, 1 at its end: with origin 100 and width 200, x = 200
			// gives 0.5.
			float normalized = (x - line.originX) * line.inverseWidth;

			float offset = curve.Evaluate(normalized);

			// The derivative is taken ahead of the curve rather than against it, so a knot with a step between its
			// two sides is measured on the ease's own line rather than as a vertical wall.
			float ahead = curve.Evaluate(normalized + SlopeStep);

			position = new Vector2(x, baselineY + offset * line.height);

			// Turns the change in curve value into pixels of rise per pixel of run; height 40,
			// width 200 and a change of 0.01 over the step give about 1.02.
			float slope = (ahead - offset) * line.height * line.inverseWidth / SlopeStep;
			// Scales (1, slope) to unit length, so a flat slope gives (1, 0).
			float length = 1 / Mathf.Sqrt(1 + slope * slope);

			tangent = new Vector2(length, slope * length);
		}

		/// <summary>
		/// The increment the derivative is measured across, as a fraction of the curve's own width.
		/// </summary>
		const float SlopeStep = 1f / 512;

		public struct Bend
		{
			internal float originX;
			internal float inverseWidth;
			internal float height;
		}
	}
}
