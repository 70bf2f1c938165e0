using UnityEngine;

namespace BelraLix
{
	public abstract partial class BaselineCurveModifier<TShape, TLine>
	{
		sealed partial class Channel
		{
			/// <summary>
			/// Before the mesh is built: measures each gathered range on the laid-out lines, lets its owner fix
			/// the geometry (<see cref="BeginRange"/>) and add one line per laid-out line the range touches,
			/// and marks the range's clusters with the placement they are bent by. Build space is the layout
			/// box's top-left, x to the right and y up.
			/// </summary>
			void Prepare()
			{
				placements.FakeClear();
				attribute.ClearAll();
				prepareCycle++;
				var glyphs = buffers.positionedGlyphs;
				var lines = buffers.lines;

				for (int r = 0; r < ranges.Count; r++)
				{
					ref var ride = ref ranges[r];
					var owner = ride.owner;
					if (owner.prepareStamp != prepareCycle)
					{
						owner.prepareStamp = prepareCycle;
						owner.BeginPrepare();
					}
					if (!owner.Bends(in ride.shape)) continue;

					// The range's extent over the glyphs it holds.
					int firstLine = int.MaxValue, lastLine = -1;
					float minX = float.MaxValue, maxX = float.MinValue;
					for (int g = 0; g < glyphs.count; g++)
					{
						ref var glyph = ref glyphs.data[g];
						if (glyph.cluster < ride.start || glyph.cluster >= ride.end) continue;
						firstLine = Mathf.Min(firstLine, glyph.line);
						lastLine = Mathf.Max(lastLine, glyph.line);
						minX = Mathf.Min(minX, glyph.left);
						maxX = Mathf.Max(maxX, glyph.left + glyph.advance);
					}
					if (lastLine < 0 || lastLine >= lines.count) continue;

					float minTop = float.MaxValue, maxTop = float.MinValue;
					for (int l = firstLine; l <= lastLine; l++)
					{
						minTop = Mathf.Min(minTop, -lines[l].top);
						maxTop = Mathf.Max(maxTop, -lines[l].top);
					}
					var extent = new BaselineExtent(minX, maxX, minTop, maxTop, -lines[firstLine].baseline,
						uniText.Alignment, lines[firstLine].IsRtl);
					if (!owner.BeginRange(in ride.shape, in extent)) continue;

					for (int l = firstLine; l <= lastLine; l++)
					{
						placements.Add(new Placement { owner = owner, line = owner.AddLine(-lines[l].top) });
						int slot = placements.Count;
						for (int g = 0; g < glyphs.count; g++)
						{
							ref var glyph = ref glyphs.data[g];
							if (glyph.line == l && glyph.cluster >= ride.start && glyph.cluster < ride.end)
								attribute.buffer.data[glyph.cluster] = slot;
						}
					}
				}
			}
		}
	}
}
