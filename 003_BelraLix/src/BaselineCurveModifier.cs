using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace BelraLix
{
	/// <summary>
	/// Bends baselines by rewriting each glyph's generated vertices, so each glyph is moved onto its own bent
	/// baseline and turned along it.
	/// </summary>
	[Serializable]
	public abstract partial class BaselineCurveModifier<TShape, TLine> : PooledAttributeModifier<int>
	{
		[NonSerialized] Channel pass;
		[NonSerialized] int prepareStamp;

		/// <summary>
		/// Resolves the bend for one applied range, once per mesh build.
		/// </summary>
		protected abstract TShape ResolveShape(in RangeApplyContext context);

		/// <summary>
		/// True when the shape actually bends the text. A shape that bends nothing is skipped, and a range that
		/// resolves no bend at all costs nothing at all.
		/// </summary>
		protected abstract bool Bends(in TShape shape);

		/// <summary>
		/// Fixes the geometry every line not yet added is measured against. True when there is anything to bend.
		/// </summary>
		protected abstract bool BeginRange(in TShape shape, in BaselineExtent extent);

		/// <summary>
		/// Adds the line the coming cluster is set on, keeping its own transform.
		/// </summary>
		protected abstract TLine AddLine(float top);

		/// <summary>
		/// Where the baseline at the given column sits, and which way it runs, for the given line.
		/// </summary>
		protected abstract void Place(in TLine line, float x, float baselineY, out Vector2 position, out Vector2 tangent);

		/// <summary>
		/// Sealed so the shared channel is always a Channel, which the cast in OnEnable relies on.
		/// </summary>
		protected sealed override AttributeChannel CreateChannel()
		{
			return new Channel();
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			pass = (Channel)SharedChannel;
			prepareStamp = 0;
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			pass = null;
			prepareStamp = 0;
		}

		protected sealed override void OnApply(in RangeApplyContext context)
		{
			// The shape is resolved once per applied range and stored with its bounds.
			pass.AddRange(this, context.Segment.Range.start, context.Segment.Range.End, ResolveShape(in context));
		}

		protected virtual void BeginPrepare()
		{
		}

		sealed partial class Channel : AttributeChannel
		{
			/// <summary>
			/// One applied range, with its owner and the bend it resolved.
			/// </summary>
			struct Ride
			{
				public BaselineCurveModifier<TShape, TLine> owner;
				public int start;
				public int end;
				public TShape shape;
			}

			/// <summary>
			/// The owner and line a bent cluster's glyphs are placed with.
			/// </summary>
			struct Placement
			{
				public BaselineCurveModifier<TShape, TLine> owner;
				public TLine line;
			}

			readonly PooledList<Ride> ranges = new PooledList<Ride>();
			readonly PooledList<Placement> placements = new PooledList<Placement>();

			PooledArrayAttribute<int> attribute;

			Action prepareCallback;
			Action glyphCallback;

			int prepareCycle;

			internal void AddRange(BaselineCurveModifier<TShape, TLine> owner, int start, int end, TShape shape)
			{
				ranges.Add(new Ride { owner = owner, start = start, end = end, shape = shape });
			}

			protected override void OnActivate()
			{
				attribute = buffers.GetAttributeData<PooledArrayAttribute<int>>(Key);

				ranges.FakeClear();
				placements.FakeClear();

				// Each delegate is made once, so the same instance goes to Subscribe and
				// Unsubscribe and reactivation allocates nothing.
				if (prepareCallback == null) prepareCallback = Prepare;
				if (glyphCallback == null) glyphCallback = OnGlyph;

				uniText.BeforeGenerateMesh.Subscribe(prepareCallback);
				uniText.MeshGenerator.onGlyph.Subscribe(glyphCallback);
			}

			protected override void OnDeactivate()
			{
				uniText.BeforeGenerateMesh.Unsubscribe(prepareCallback);
				uniText.MeshGenerator.onGlyph.Unsubscribe(glyphCallback);

				// Clears the stored indices so no cluster still points at a placement once the
				// channel stops.
				var stored = attribute;
				if (stored != null && stored.buffer.data != null)
				{
					stored.buffer.data.AsSpan().Clear();
				}
			}

			protected override void OnBeginCycle()
			{
				// Ranges are gathered afresh each cycle; placements are kept here.
				ranges.FakeClear();
			}

			protected override void OnRelease()
			{
				attribute = null;
				ranges.Return();
				placements.Return();
			}

			/// <summary>
			/// Moves the glyph just generated onto its line's bent baseline and turns it along the baseline's
			/// direction.
			/// </summary>
			void OnGlyph()
			{
				var generator = uniText.MeshGenerator;
				// The unsigned compare rejects a negative cluster and one past the codepoint count
				// in a single test.
				if ((uint)generator.currentCluster >= (uint)buffers.codepoints.count) return;

				// Cluster slots hold a placement index plus one, so 0 means the cluster is not
				// bent: it becomes -1, which the unsigned check below rejects.
				int index = attribute.buffer.data[generator.currentCluster] - 1;
				if ((uint)index >= (uint)placements.Count) return;

				ref var placement = ref placements[index];

				var v = generator.Vertices;
				int o = generator.faceBaseIdx;

				// The middle of the glyph's own x extent, taken from the untouched build.
				float anchorX = (v[o].x + v[o + 2].x) * 0.5f;
				float baselineY = generator.baselineY;

				// Place works in the build's own space, so the generator offsets are removed here
				// and added back to its result below.
				placement.owner.Place(in placement.line, anchorX - generator.offsetX, baselineY - generator.offsetY, out var position, out var tangent);

				float originX = generator.offsetX + position.x;
				float originY = generator.offsetY + position.y;

				// Turns each of the quad's four corners about the anchor on the old baseline,
				// using the tangent as cosine and sine, then sets it at the bent point. The
				// tangent must be unit length or the glyph is scaled too; a tangent of (1, 0) only
				// moves the glyph.
				for (int i = 0; i < 4; i++)
				{
					ref var vertex = ref v[o + i];

					float dx = vertex.x - anchorX;
					float dy = vertex.y - baselineY;

					vertex.x = originX + dx * tangent.x - dy * tangent.y;
					vertex.y = originY + dx * tangent.y + dy * tangent.x;
				}
			}
		}

		/// <summary>
		/// The baselines the build has already finished measuring, in its own space.
		/// </summary>
		protected readonly struct BaselineExtent
		{
			/// <summary>
			/// The leftmost a line reaches.
			/// </summary>
			public float MinX { get; }

			/// <summary>
			/// The rightmost a line reaches.
			/// </summary>
			public float MaxX { get; }

			/// <summary>
			/// The smallest line top.
			/// </summary>
			public float MinTop { get; }

			/// <summary>
			/// The largest line top.
			/// </summary>
			public float MaxTop { get; }

			/// <summary>
			/// The baseline of the first line.
			/// </summary>
			public float FirstBaseline { get; }

			public HorizontalAlignment Alignment { get; }
			public bool IsRtl { get; }

			public float Width => MaxX - MinX;
			public float CenterX => (MinX + MaxX) * 0.5f;

			internal BaselineExtent(float minX, float maxX, float minTop, float maxTop,
				float firstBaseline, HorizontalAlignment alignment, bool isRtl)
			{
				MinX = minX;
				MaxX = maxX;
				MinTop = minTop;
				MaxTop = maxTop;
				FirstBaseline = firstBaseline;
				Alignment = alignment;
				IsRtl = isRtl;
			}
		}
	}
}
