using System.Runtime.CompilerServices;
using Unity.Burst;

namespace BelraLix
{
	/// <summary>
	/// Word boundaries (UAX #29 WB1-WB999): letters, numbers and their in-word punctuation
	/// ("can't", "3.14"), katakana and connectors stay one word, marks and format characters go
	/// with what they follow (WB4), and regional indicators pair up (WB15/16).
	/// </summary>
	[BurstCompile]
	internal static class UniTextWordBurst
	{
		/// <summary>
		/// tables must be non-null and codePoints must hold length entries. outBoundaries needs
		/// length + 1 slots: slot i is true where a word boundary is before i, and slots 0 and
		/// length always are.
		/// </summary>
		internal static unsafe void Resolve(int* codePoints, int length, UnicodeTables* tables, bool* outBoundaries) =>
			ResolveEntry(codePoints, length, tables, outBoundaries);

		/// <summary>How a word's character counts where a caller passes over white space or punctuation.</summary>
		internal static WordCharClass ClassOf(int codePoint)
		{
			var category = UnicodeData.Provider.GetGeneralCategory(codePoint);
			if ((category >= GeneralCategory.Zs && category <= GeneralCategory.Zp) || (codePoint >= 9 && codePoint <= 13) || codePoint == 0x85)
				return WordCharClass.Whitespace;
			return category >= GeneralCategory.Pc && category <= GeneralCategory.So ? WordCharClass.Punctuation : WordCharClass.Word;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static bool IsIgnored(WordBreakProperty wb) =>
			wb == WordBreakProperty.Extend || wb == WordBreakProperty.Format || wb == WordBreakProperty.ZWJ;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static bool IsNewline(WordBreakProperty wb) =>
			wb == WordBreakProperty.Newline || wb == WordBreakProperty.CR || wb == WordBreakProperty.LF;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static bool IsAHLetter(WordBreakProperty wb) =>
			wb == WordBreakProperty.ALetter || wb == WordBreakProperty.Hebrew_Letter;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static bool IsMidLetter(WordBreakProperty wb) =>
			wb == WordBreakProperty.MidLetter || wb == WordBreakProperty.MidNumLet || wb == WordBreakProperty.Single_Quote;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static bool IsMidNum(WordBreakProperty wb) =>
			wb == WordBreakProperty.MidNum || wb == WordBreakProperty.MidNumLet || wb == WordBreakProperty.Single_Quote;

		/// <summary>
		/// before and beforeBefore are the last two code points' properties with WB4's extends
		/// left out (Other at the start of text); next is the first after the boundary's that is
		/// no extend. regionalRun counts the regional indicators in a row before the boundary.
		/// </summary>
		private static bool IsBoundary(WordBreakProperty beforeRaw, WordBreakProperty before, WordBreakProperty beforeBefore,
			WordBreakProperty after, bool afterPictographic, WordBreakProperty next, int regionalRun)
		{
			if (beforeRaw == WordBreakProperty.CR && after == WordBreakProperty.LF) return false;
			if (IsNewline(beforeRaw) || IsNewline(after)) return true;
			if (beforeRaw == WordBreakProperty.ZWJ && afterPictographic) return false;
			if (beforeRaw == WordBreakProperty.WSegSpace && after == WordBreakProperty.WSegSpace) return false;
			if (IsIgnored(after)) return false;
			if (IsAHLetter(before) && IsAHLetter(after)) return false;
			if (IsAHLetter(before) && IsMidLetter(after) && IsAHLetter(next)) return false;
			if (IsAHLetter(beforeBefore) && IsMidLetter(before) && IsAHLetter(after)) return false;
			if (before == WordBreakProperty.Hebrew_Letter && after == WordBreakProperty.Single_Quote) return false;
			if (before == WordBreakProperty.Hebrew_Letter && after == WordBreakProperty.Double_Quote && next == WordBreakProperty.Hebrew_Letter) return false;
			if (beforeBefore == WordBreakProperty.Hebrew_Letter && before == WordBreakProperty.Double_Quote && after == WordBreakProperty.Hebrew_Letter) return false;
			bool beforeNumeric = before == WordBreakProperty.Numeric, afterNumeric = after == WordBreakProperty.Numeric;
			if ((beforeNumeric || IsAHLetter(before)) && (afterNumeric || IsAHLetter(after))) return false;
			if (beforeBefore == WordBreakProperty.Numeric && IsMidNum(before) && afterNumeric) return false;
			if (beforeNumeric && IsMidNum(after) && next == WordBreakProperty.Numeric) return false;
			if (before == WordBreakProperty.Katakana && after == WordBreakProperty.Katakana) return false;
			if ((IsAHLetter(before) || beforeNumeric || before == WordBreakProperty.Katakana || before == WordBreakProperty.ExtendNumLet)
				&& after == WordBreakProperty.ExtendNumLet) return false;
			if (before == WordBreakProperty.ExtendNumLet && (IsAHLetter(after) || afterNumeric || after == WordBreakProperty.Katakana)) return false;
			return !(before == WordBreakProperty.Regional_Indicator && after == WordBreakProperty.Regional_Indicator && (regionalRun & 1) == 1);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[BurstCompile(CompileSynchronously = true)]
		private static unsafe void ResolveEntry(int* codePoints, int length, UnicodeTables* tables, bool* outBoundaries)
		{
			var t = *tables;
			outBoundaries[0] = true;
			outBoundaries[length] = true;
			if (length == 0) return;

			var raw = t.GetWordBreak(codePoints[0]);
			var before = raw;
			var beforeBefore = WordBreakProperty.Other;
			int regionalRun = raw == WordBreakProperty.Regional_Indicator ? 1 : 0;
			for (int i = 1; i < length; i++)
			{
				var after = t.GetWordBreak(codePoints[i]);
				var next = WordBreakProperty.Other;
				for (int j = i + 1; j < length; j++)
				{
					next = t.GetWordBreak(codePoints[j]);
					if (!IsIgnored(next)) break;
				}
				outBoundaries[i] = IsBoundary(raw, before, beforeBefore, after, t.IsExtendedPictographic(codePoints[i]), next, regionalRun);

				// WB4: an extend after anything but a newline goes with what it follows; after a
				// newline (or at the start of text) it stands for itself.
				if (!IsIgnored(after) || IsNewline(raw))
				{
					beforeBefore = before;
					before = after;
					regionalRun = after == WordBreakProperty.Regional_Indicator ? regionalRun + 1 : 0;
				}
				raw = after;
			}
		}
	}
}
