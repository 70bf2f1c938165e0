using System.Runtime.CompilerServices;
using Unity.Burst;

namespace BelraLix
{
	/// <summary>
	/// Extended grapheme cluster boundaries (UAX #29 GB1-GB999): CR LF, Hangul syllables, marks,
	/// prepends, Indic conjuncts (GB9c), emoji ZWJ sequences (GB11) and regional-indicator pairs
	/// (GB12/13) stay in one cluster.
	/// </summary>
	[BurstCompile]
	internal static class UniTextGraphemeBurst
	{
		/// <summary>
		/// tables must be non-null and codePoints must hold length entries. outBoundaries needs
		/// length + 1 slots: slot i is true where a cluster starts at i, and slots 0 and length
		/// always are.
		/// </summary>
		internal static unsafe void Resolve(int* codePoints, int length, UnicodeTables* tables, bool* outBoundaries) =>
			ResolveEntry(codePoints, length, tables, outBoundaries);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static bool IsControl(GraphemeClusterBreak gcb) =>
			gcb == GraphemeClusterBreak.Control || gcb == GraphemeClusterBreak.CR || gcb == GraphemeClusterBreak.LF;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[BurstCompile(CompileSynchronously = true)]
		private static unsafe void ResolveEntry(int* codePoints, int length, UnicodeTables* tables, bool* outBoundaries)
		{
			var t = *tables;
			outBoundaries[0] = true;
			outBoundaries[length] = true;
			if (length == 0) return;

			var before = t.GetGraphemeClusterBreak(codePoints[0]);
			// What the text before the boundary ends in: the count of regional indicators in a row
			// (GB12/13), ExtPict Extend* (GB11) and ExtPict Extend* ZWJ, and an Indic consonant
			// followed by extends and linkers (1), with a linker among them (2) (GB9c).
			int regionalRun = before == GraphemeClusterBreak.Regional_Indicator ? 1 : 0;
			bool pictographic = t.IsExtendedPictographic(codePoints[0]);
			bool pictographicZwj = false;
			int conjunct = t.GetIndicConjunctBreak(codePoints[0]) == IndicConjunctBreak.Consonant ? 1 : 0;
			for (int i = 1; i < length; i++)
			{
				int cp = codePoints[i];
				var after = t.GetGraphemeClusterBreak(cp);
				var incb = t.GetIndicConjunctBreak(cp);
				bool afterPictographic = t.IsExtendedPictographic(cp);
				bool boundary;
				if (before == GraphemeClusterBreak.CR && after == GraphemeClusterBreak.LF) boundary = false;
				else if (IsControl(before) || IsControl(after)) boundary = true;
				else if (before == GraphemeClusterBreak.L && (after == GraphemeClusterBreak.L || after == GraphemeClusterBreak.V
					|| after == GraphemeClusterBreak.LV || after == GraphemeClusterBreak.LVT)) boundary = false;
				else if ((before == GraphemeClusterBreak.LV || before == GraphemeClusterBreak.V)
					&& (after == GraphemeClusterBreak.V || after == GraphemeClusterBreak.T)) boundary = false;
				else if ((before == GraphemeClusterBreak.LVT || before == GraphemeClusterBreak.T) && after == GraphemeClusterBreak.T) boundary = false;
				else if (after == GraphemeClusterBreak.Extend || after == GraphemeClusterBreak.ZWJ
					|| after == GraphemeClusterBreak.SpacingMark || before == GraphemeClusterBreak.Prepend) boundary = false;
				else if (conjunct == 2 && incb == IndicConjunctBreak.Consonant) boundary = false;
				else if (pictographicZwj && afterPictographic) boundary = false;
				else boundary = !(before == GraphemeClusterBreak.Regional_Indicator && after == GraphemeClusterBreak.Regional_Indicator
					&& (regionalRun & 1) == 1);
				outBoundaries[i] = boundary;

				regionalRun = after == GraphemeClusterBreak.Regional_Indicator ? regionalRun + 1 : 0;
				pictographicZwj = pictographic && after == GraphemeClusterBreak.ZWJ;
				pictographic = afterPictographic || (pictographic && after == GraphemeClusterBreak.Extend);
				conjunct = incb == IndicConjunctBreak.Consonant ? 1
					: conjunct > 0 && incb == IndicConjunctBreak.Linker ? 2
					: conjunct > 0 && incb == IndicConjunctBreak.Extend ? conjunct : 0;
				before = after;
			}
		}
	}
}
