/*
 * Computes UAX #14 style line break opportunities for an array of code points inside
 * Burst-compiled code. Resolve forwards to ResolveEntry, which fills outBreaks so that slot i
 * describes the boundary before code point i. Slot 0 is set to None and slot length to Mandatory,
 * and GetBreakTypeCore is asked about every inner boundary. GetBreakTypeCore tests rules in a
 * fixed order and returns at the first one that decides. It calls private helpers for rules that
 * need context further back or ahead, and most of those helpers step over CM and ZWJ marks while
 * scanning.
 */
using System.Runtime.CompilerServices;
using Unity.Burst;

namespace BelraLix
{
	[BurstCompile]
	internal static class UniTextLineBreakBurst
	{
		/// <summary>
		/// The pointers must stay valid for the whole call. outBreaks needs length + 1 bytes, and
		/// codePoints needs at least one element because the first code point is read
		/// unconditionally. For "a b" the slots become None, None, Optional, Mandatory.
		/// </summary>
		internal static unsafe void Resolve(
			int* codePoints,
			int length,
			UnicodeTables* tables,
			byte* outBreaks) =>
			ResolveEntry(codePoints, length, tables, outBreaks);

		/// <summary>
		/// ZWJ counts as a mark here, so every look-back or look-ahead that skips marks also skips
		/// ZWJ.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static bool IsCM(LineBreakClass cls) =>
			cls == LineBreakClass.CM || cls == LineBreakClass.ZWJ;

		/// <summary>
		/// These are the classes that a following CM or ZWJ does not attach to; a mark after one of
		/// them stands on its own instead of joining the base.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static bool IsLB9Exception(LineBreakClass cls) =>
			cls == LineBreakClass.SP || cls == LineBreakClass.BK ||
			cls == LineBreakClass.CR || cls == LineBreakClass.LF ||
			cls == LineBreakClass.NL || cls == LineBreakClass.ZW ||
			cls == LineBreakClass.ZWJ;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static bool IsAlphabetic(LineBreakClass cls) =>
			cls == LineBreakClass.AL || cls == LineBreakClass.HL;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static bool IsAksara(LineBreakClass cls) =>
			cls == LineBreakClass.AK || cls == LineBreakClass.AS;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static bool IsVirama(LineBreakClass cls) =>
			cls == LineBreakClass.VF || cls == LineBreakClass.VI;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static bool IsNumericAffix(LineBreakClass cls) =>
			cls == LineBreakClass.PO || cls == LineBreakClass.PR;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static bool IsEastAsianWide(EastAsianWidth eaw) =>
			eaw == EastAsianWidth.W || eaw == EastAsianWidth.F;

		/// <summary>
		/// Unlike IsEastAsianWide, halfwidth H also counts here; the QU helpers use this to decide
		/// whether a quote sits between East Asian characters.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static bool IsEastAsianForLB19a(EastAsianWidth eaw) =>
			eaw == EastAsianWidth.F || eaw == EastAsianWidth.W || eaw == EastAsianWidth.H;

		/// <summary>
		/// Maps classes the rules don't handle directly onto AL or NS; for example, CJ becomes NS
		/// and XX becomes AL. It is called after marks have been attached to their base, so a CM or
		/// ZWJ that still reaches it is one with no base.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static LineBreakClass ResolveClass(LineBreakClass cls)
		{
			switch (cls)
			{
				case LineBreakClass.CM:
				case LineBreakClass.SG:
				case LineBreakClass.ZWJ:
				case LineBreakClass.AI:
				case LineBreakClass.SA:
				case LineBreakClass.XX:
					return LineBreakClass.AL;
				case LineBreakClass.CJ:
					return LineBreakClass.NS;
				default:
					return cls;
			}
		}

		/// <summary>
		/// SA code points with general category Mn or Mc behave like CM, so dependent signs in
		/// complex-context scripts attach to the preceding letter; other SA code points do not
		/// count as marks.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static bool IsEffectivelyCombining(in UnicodeTables t, LineBreakClass cls, int cp)
		{
			if (IsCM(cls))
				return true;
			if (cls == LineBreakClass.SA)
			{
				var gc = t.GetGeneralCategory(cp);
				return gc == GeneralCategory.Mn || gc == GeneralCategory.Mc;
			}
			return false;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static bool IsDottedCircle(int cp) => cp == 0x25CC;

		/// <summary>
		/// Consulted only by the CM branch of CheckLB28a, with the code point just before the
		/// boundary.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static bool IsBrahmicForLB28a(in UnicodeTables t, int cp)
		{
			var script = t.GetScript(cp);
			switch (script)
			{
				case UnicodeScript.Balinese:
				case UnicodeScript.Batak:
				case UnicodeScript.Buginese:
				case UnicodeScript.Javanese:
				case UnicodeScript.KayahLi:
				case UnicodeScript.Makasar:
				case UnicodeScript.Mandaic:
				case UnicodeScript.Modi:
				case UnicodeScript.Nandinagari:
				case UnicodeScript.Sundanese:
				case UnicodeScript.TaiLe:
				case UnicodeScript.NewTaiLue:
				case UnicodeScript.Takri:
				case UnicodeScript.Tibetan:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Returns the break type for the boundary between codePoints[index] and codePoints[index +
		/// 1], so index + 1 must be below length. beforeRaw and afterRaw are unresolved table
		/// classes. The method first steps back over marks to the base code point and then works
		/// from that base's class and index. Each check may return, so moving one changes which
		/// rule wins for a given pair.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal static unsafe LineBreakType GetBreakTypeCore(
			in UnicodeTables t,
			int* codePoints,
			int length,
			int index,
			LineBreakClass beforeRaw,
			LineBreakClass afterRaw)
		{
			var beforeCp = codePoints[index];
			var afterCp = codePoints[index + 1];

			// Pre-LB9/LB10: CM/ZWJ after breakable class.
			if ((afterRaw == LineBreakClass.CM || afterRaw == LineBreakClass.ZWJ)
				&& !IsLB9Exception(beforeRaw))
			{
				// For example, "e" followed by U+0301 gives None, which keeps the accent on its
				// letter.
				return LineBreakType.None;
			}

			// LB9 skip optimization (TR14 reference implementation).
			if (beforeRaw == LineBreakClass.AL || beforeRaw == LineBreakClass.NU)
			{
				// Returns early when letters or digits are on both sides. Later rules would also
				// keep these pairs together, and this skips their look-backs.
				if (afterRaw == LineBreakClass.AL || afterRaw == LineBreakClass.NU)
					return LineBreakType.None;
			}

			// SA complex-context skip.
			if (afterRaw == LineBreakClass.SA
				&& IsEffectivelyCombining(in t, afterRaw, afterCp)
				&& !IsLB9Exception(beforeRaw))
			{
				return LineBreakType.None;
			}

			// Skip to effective base (skip preceding combining marks per LB9).
			var effectiveBeforeClass = beforeRaw;
			int effectiveIndex = index;
			int effectiveCp = beforeCp;
			// Example: "x", U+0301, U+0301 with index 2 walks back to effectiveIndex 0 and class
			// AL. The loop stops at index 0 even if that code point is still a mark.
			while (effectiveIndex > 0 && IsEffectivelyCombining(in t, effectiveBeforeClass, effectiveCp))
			{
				effectiveIndex--;
				effectiveCp = codePoints[effectiveIndex];
				effectiveBeforeClass = t.GetLineBreakClass(effectiveCp);
			}

			// A mark at the very start of the text, with no base, is then treated as AL.
			if (IsEffectivelyCombining(in t, effectiveBeforeClass, effectiveCp))
				effectiveBeforeClass = LineBreakClass.AL;

			// Complex-context CM attached to exception is an effective AL.
			if (IsLB9Exception(effectiveBeforeClass)
				&& IsEffectivelyCombining(in t, beforeRaw, beforeCp))
			{
				effectiveBeforeClass = LineBreakClass.AL;
			}

			// LB10: ZWJ-after-CM doesn't attach.
			if (beforeRaw == LineBreakClass.ZWJ)
				return LineBreakType.None;

			// Resolve AI/SG/XX/CM/SA/CJ to AL/NS.
			var resolvedBefore = ResolveClass(effectiveBeforeClass);
			var resolvedAfter = ResolveClass(afterRaw);

			// LB4-LB7.
			if (resolvedBefore == LineBreakClass.BK) return LineBreakType.Mandatory;
			// CR LF stays together and the break comes after LF, so "\r\n" gives None between the
			// two and Mandatory after them.
			if (resolvedBefore == LineBreakClass.CR && resolvedAfter == LineBreakClass.LF)
				return LineBreakType.None;
			if (resolvedBefore == LineBreakClass.CR
				|| resolvedBefore == LineBreakClass.LF
				|| resolvedBefore == LineBreakClass.NL)
			{
				return LineBreakType.Mandatory;
			}
			if (resolvedAfter == LineBreakClass.BK
				|| resolvedAfter == LineBreakClass.CR
				|| resolvedAfter == LineBreakClass.LF
				|| resolvedAfter == LineBreakClass.NL)
			{
				return LineBreakType.None;
			}
			// No break before spaces or ZW; whether to break after them is decided further down.
			if (resolvedAfter == LineBreakClass.SP || resolvedAfter == LineBreakClass.ZW)
				return LineBreakType.None;
			if (resolvedBefore == LineBreakClass.ZW)
				return LineBreakType.Optional;

			// LB8: ZW SP* is a break opportunity.
			if (resolvedBefore == LineBreakClass.SP)
			{
				// Look back for ZW as raw class (not effective).
				for (int j = effectiveIndex - 1; j >= 0; j--)
				{
					var rawJ = t.GetLineBreakClass(codePoints[j]);
					if (rawJ == LineBreakClass.SP) continue;
					if (rawJ == LineBreakClass.ZW) return LineBreakType.Optional;
					break;
				}
			}

			// LB11: WJ/GL/CL/CP/EX/IS/SY.
			if (resolvedBefore == LineBreakClass.WJ || resolvedAfter == LineBreakClass.WJ)
				return LineBreakType.None;
			if (resolvedBefore == LineBreakClass.GL) return LineBreakType.None;
			// GL glues to both sides, except after SP, BA, HY or HH, where later rules decide.
			if (resolvedAfter == LineBreakClass.GL
				&& resolvedBefore != LineBreakClass.SP
				&& resolvedBefore != LineBreakClass.BA
				&& resolvedBefore != LineBreakClass.HH
				&& resolvedBefore != LineBreakClass.HY)
			{
				return LineBreakType.None;
			}
			// CL, CP, EX and SY get no break before them. IS is held back until the
			// space-before-number check further down.
			if (resolvedAfter == LineBreakClass.CL
				|| resolvedAfter == LineBreakClass.CP
				|| resolvedAfter == LineBreakClass.EX
				|| resolvedAfter == LineBreakClass.SY)
			{
				return LineBreakType.None;
			}

			// LB14: OP quote handling — skip preceding CM and/or SP.
			if (resolvedBefore == LineBreakClass.OP)
				return LineBreakType.None;
			// This also holds across spaces and marks: in "( x" the boundary between the space and
			// x is None.
			if (resolvedBefore == LineBreakClass.SP)
			{
				for (int k = effectiveIndex - 1; k >= 0; k--)
				{
					var rawK = t.GetLineBreakClass(codePoints[k]);
					if (IsCM(rawK)) continue;
					var resK = ResolveClass(rawK);
					if (resK == LineBreakClass.OP) return LineBreakType.None;
					if (resK != LineBreakClass.SP) break;
				}
			}

			// LB15/15a/15b: OP after quote (Pi, allowing SP skip).
			if (resolvedAfter == LineBreakClass.OP && CheckLB15(in t, codePoints, effectiveIndex, resolvedBefore))
				return LineBreakType.None;

			// LB18 numbers with intervening spaces, QU rules, LB19a.
			if (resolvedBefore == LineBreakClass.SP && resolvedAfter == LineBreakClass.IS)
			{
				if (LookAheadGetClass(in t, codePoints, length, index + 2) == LineBreakClass.NU)
					return LineBreakType.Optional;
			}

			if (resolvedAfter == LineBreakClass.IS)
				return LineBreakType.None;

			// LB16: NS skip spaces.
			if (resolvedAfter == LineBreakClass.NS)
			{
				var prevNS = PrevResolvedSkippingSpaces(in t, codePoints, effectiveIndex, resolvedBefore);
				if (prevNS == LineBreakClass.CL || prevNS == LineBreakClass.CP)
					return LineBreakType.None;
			}

			if (resolvedAfter == LineBreakClass.B2
				&& PrevResolvedSkippingSpaces(in t, codePoints, effectiveIndex, resolvedBefore) == LineBreakClass.B2)
			{
				return LineBreakType.None;
			}

			// Any boundary after a space that gets this far ends here. HandleLB18 returns false
			// for the quote and bracket cases it recognises; otherwise the space gives a break.
			// Rules below therefore never see SP as the before class.
			if (resolvedBefore == LineBreakClass.SP)
			{
				if (!HandleLB18(in t, codePoints, length, index, resolvedAfter, afterCp))
					return LineBreakType.None;
				return LineBreakType.Optional;
			}

			// LB19: QU on either side.
			if ((resolvedAfter == LineBreakClass.QU
					&& !CanBreakBeforeQU(in t, codePoints, length, index, afterCp, effectiveCp))
				|| (resolvedBefore == LineBreakClass.QU
					&& !CanBreakAfterQU(in t, codePoints, effectiveIndex, effectiveCp, afterCp)))
			{
				return LineBreakType.None;
			}

			// LB20: Contingent break.
			if (resolvedBefore == LineBreakClass.CB || resolvedAfter == LineBreakClass.CB)
				return LineBreakType.Optional;

			// LB21: hyphen handling.
			if ((resolvedBefore == LineBreakClass.HY || resolvedBefore == LineBreakClass.HH)
				&& IsWordInitialHyphen(in t, codePoints, effectiveIndex)
				&& IsAlphabetic(resolvedAfter))
			{
				return LineBreakType.None;
			}

			// No break before BA, HY, HH or NS, and none after BB.
			if (resolvedAfter == LineBreakClass.BA
				|| resolvedAfter == LineBreakClass.HY
				|| resolvedAfter == LineBreakClass.HH
				|| resolvedAfter == LineBreakClass.NS
				|| resolvedBefore == LineBreakClass.BB)
			{
				return LineBreakType.None;
			}

			// LB21a: HL before HY/HH in word-initial sequence.
			if ((resolvedBefore == LineBreakClass.HY || resolvedBefore == LineBreakClass.HH)
				&& resolvedAfter != LineBreakClass.HL
				&& IsHLBeforeHyphen(in t, codePoints, effectiveIndex))
			{
				return LineBreakType.None;
			}

			// LB21b: SY before HL.
			if (resolvedBefore == LineBreakClass.SY && resolvedAfter == LineBreakClass.HL)
				return LineBreakType.None;

			// LB22: Inside.
			if (resolvedAfter == LineBreakClass.IN) return LineBreakType.None;
			if ((IsAlphabetic(resolvedBefore) && resolvedAfter == LineBreakClass.NU)
				|| (resolvedBefore == LineBreakClass.NU && IsAlphabetic(resolvedAfter)))
			{
				return LineBreakType.None;
			}

			// LB23a: numeric prefix/suffix ideographic.
			if ((resolvedBefore == LineBreakClass.PR
					&& (resolvedAfter == LineBreakClass.ID
						|| resolvedAfter == LineBreakClass.EB
						|| resolvedAfter == LineBreakClass.EM))
				|| ((resolvedBefore == LineBreakClass.ID
						|| resolvedBefore == LineBreakClass.EB
						|| resolvedBefore == LineBreakClass.EM)
					&& resolvedAfter == LineBreakClass.PO))
			{
				return LineBreakType.None;
			}

			// LB24: numeric affix next to alphabetic.
			if ((IsNumericAffix(resolvedBefore) && IsAlphabetic(resolvedAfter))
				|| (IsAlphabetic(resolvedBefore) && IsNumericAffix(resolvedAfter)))
			{
				return LineBreakType.None;
			}

			// LB25: numeric patterns.
			if (!CheckLB25(
				in t, codePoints, length, index, effectiveIndex,
				resolvedBefore, resolvedAfter))
			{
				return LineBreakType.None;
			}

			// LB26: Korean syllable blocks.
			if ((resolvedBefore == LineBreakClass.JL
					&& (resolvedAfter == LineBreakClass.JL
						|| resolvedAfter == LineBreakClass.JV
						|| resolvedAfter == LineBreakClass.H2
						|| resolvedAfter == LineBreakClass.H3))
				|| ((resolvedBefore == LineBreakClass.JV || resolvedBefore == LineBreakClass.H2)
					&& (resolvedAfter == LineBreakClass.JV
						|| resolvedAfter == LineBreakClass.JT))
				|| ((resolvedBefore == LineBreakClass.JT || resolvedBefore == LineBreakClass.H3)
					&& resolvedAfter == LineBreakClass.JT))
			{
				return LineBreakType.None;
			}

			// LB27: Korean-PO/PR.
			if ((resolvedBefore.IsHangul() && resolvedAfter == LineBreakClass.PO)
				|| (resolvedBefore == LineBreakClass.PR && resolvedAfter.IsHangul()))
			{
				return LineBreakType.None;
			}

			// Letters next to letters stay together; other pairs that reach this point go on to
			// the Brahmic checks.
			if (IsAlphabetic(resolvedBefore) && IsAlphabetic(resolvedAfter))
				return LineBreakType.None;

			// LB28a: Brahmic scripts.
			if (!CheckLB28a(
				in t, codePoints, length, index, effectiveIndex,
				resolvedBefore, resolvedAfter, beforeRaw, effectiveBeforeClass,
				beforeCp, afterCp, effectiveCp))
			{
				return LineBreakType.None;
			}

			// LB29: IS x AL/HL.
			if (resolvedBefore == LineBreakClass.IS && IsAlphabetic(resolvedAfter))
				return LineBreakType.None;

			// LB30: AL/HL/NU × OP / CP × AL/HL/NU (OP parentheses not East-Asian wide).
			if (((IsAlphabetic(resolvedBefore) || resolvedBefore == LineBreakClass.NU)
					&& (resolvedAfter == LineBreakClass.OP
						&& !IsEastAsianWide(t.GetEastAsianWidth(afterCp))))
				|| (resolvedBefore == LineBreakClass.CP
					&& (IsAlphabetic(resolvedAfter) || resolvedAfter == LineBreakClass.NU)))
			{
				return LineBreakType.None;
			}

			// LB30a: RI parity rule.
			if (effectiveBeforeClass == LineBreakClass.RI || resolvedBefore == LineBreakClass.RI)
			{
				if (resolvedAfter == LineBreakClass.RI)
				{
					int riCount = 1;
					for (int p = effectiveIndex - 1; p >= 0; p--)
					{
						var cls = t.GetLineBreakClass(codePoints[p]);
						if (IsCM(cls)) continue;
						if (cls != LineBreakClass.RI) break;
						riCount++;
					}
					if ((riCount & 1) == 1) return LineBreakType.None;
				}
			}

			// LB30b: emoji modifier sequence — EB/Extended_Pictographic+Cn × EM.
			if (resolvedAfter == LineBreakClass.EM)
			{
				if (resolvedBefore == LineBreakClass.EB
					|| (t.IsExtendedPictographic(effectiveCp)
						&& t.GetGeneralCategory(effectiveCp) == GeneralCategory.Cn))
				{
					return LineBreakType.None;
				}
			}

			// Any pair that no rule claimed may break.
			return LineBreakType.Optional;
		}

		/// <summary>
		/// Returns the resolved class of the first non-mark at or after start. Running off the end
		/// returns XX unresolved, which callers read as end of text.
		/// </summary>
		private static unsafe LineBreakClass LookAheadGetClass(in UnicodeTables t, int* codePoints, int length, int start)
		{
			for (int j = start; j < length; j++)
			{
				var cls = t.GetLineBreakClass(codePoints[j]);
				if (!IsCM(cls)) return ResolveClass(cls);
			}
			return LineBreakClass.XX;
		}

		/// <summary>
		/// Walks back from the base over SP and marks to the nearest other class. quoteIndex is set
		/// only inside that loop, so the rule needs at least one space between the quote and OP.
		/// The quote must be Pi and must either start the text or follow one of BK, CR, LF, NL, SP,
		/// ZW, CB or GL, with marks skipped. A quote preceded only by marks gives false.
		/// </summary>
		private static unsafe bool CheckLB15(
			in UnicodeTables t, int* codePoints, int effectiveIndex, LineBreakClass before)
		{
			var prev = before;
			int prevIndex = effectiveIndex;
			int quoteIndex = -1;

			while (prev == LineBreakClass.SP && prevIndex > 0)
			{
				prevIndex--;
				var raw = t.GetLineBreakClass(codePoints[prevIndex]);
				if (IsCM(raw)) continue;
				prev = ResolveClass(raw);
				if (prev == LineBreakClass.QU) quoteIndex = prevIndex;
			}

			if (prev != LineBreakClass.QU) return false;
			if (quoteIndex < 0 || t.GetGeneralCategory(codePoints[quoteIndex]) != GeneralCategory.Pi)
				return false;
			if (quoteIndex == 0) return true;

			for (int q = quoteIndex - 1; q >= 0; q--)
			{
				var rcls = t.GetLineBreakClass(codePoints[q]);
				if (IsCM(rcls)) continue;
				return rcls == LineBreakClass.BK
					|| rcls == LineBreakClass.CR
					|| rcls == LineBreakClass.LF
					|| rcls == LineBreakClass.NL
					|| rcls == LineBreakClass.SP
					|| rcls == LineBreakClass.ZW
					|| rcls == LineBreakClass.CB
					|| rcls == LineBreakClass.GL;
			}
			return false;
		}

		/// <summary>
		/// Returns the first resolved non-space class before the base, skipping marks. When the
		/// starting class is AL, it also steps back one code point before scanning spaces. If only
		/// spaces lead back to index 0, SP is returned.
		/// </summary>
		private static unsafe LineBreakClass PrevResolvedSkippingSpaces(
			in UnicodeTables t, int* codePoints, int effectiveIndex, LineBreakClass before)
		{
			var prev = before;
			int prevIndex = effectiveIndex;
			while ((prev == LineBreakClass.SP || prev == LineBreakClass.AL) && prevIndex > 0)
			{
				prevIndex--;
				var raw = t.GetLineBreakClass(codePoints[prevIndex]);
				if (IsCM(raw)) continue;
				prev = ResolveClass(raw);
				if (prev != LineBreakClass.SP) break;
			}
			return prev;
		}

		/// <summary>
		/// False means no break at a space boundary. A Pf quote after the space keeps the boundary
		/// closed when the next non-mark is end of text or a closing, glue, space or break class.
		/// Otherwise the scan looks back over spaces and marks. If the nearest class is an OP or Pi
		/// quote that starts the text or follows a break, space, glue, OP or QU class, the boundary
		/// stays closed. Any other nearest class, or an OP preceded only by marks, allows the
		/// break.
		/// </summary>
		private static unsafe bool HandleLB18(
			in UnicodeTables t, int* codePoints, int length, int index,
			LineBreakClass after, int afterCp)
		{
			// LB18: Final Quote (Pf) after SP doesn't break if followed by XX etc.
			if (after == LineBreakClass.QU
				&& t.GetGeneralCategory(afterCp) == GeneralCategory.Pf)
			{
				var afterAfter = LookAheadGetClass(in t, codePoints, length, index + 2);
				if (afterAfter == LineBreakClass.XX
					|| afterAfter == LineBreakClass.SP
					|| afterAfter == LineBreakClass.GL
					|| afterAfter == LineBreakClass.WJ
					|| afterAfter == LineBreakClass.CL
					|| afterAfter == LineBreakClass.QU
					|| afterAfter == LineBreakClass.CP
					|| afterAfter == LineBreakClass.EX
					|| afterAfter == LineBreakClass.IS
					|| afterAfter == LineBreakClass.SY
					|| afterAfter == LineBreakClass.BK
					|| afterAfter == LineBreakClass.CR
					|| afterAfter == LineBreakClass.LF
					|| afterAfter == LineBreakClass.NL
					|| afterAfter == LineBreakClass.ZW)
				{
					return false;
				}
			}

			// Look back for QU, stopping at OP/QU boundary.
			for (int j = index - 1; j >= 0; j--)
			{
				var rcls = t.GetLineBreakClass(codePoints[j]);
				if (rcls == LineBreakClass.SP || IsCM(rcls)) continue;

				if (rcls == LineBreakClass.OP
					|| (rcls == LineBreakClass.QU
						&& t.GetGeneralCategory(codePoints[j]) == GeneralCategory.Pi))
				{
					if (j == 0) return false;
					for (int k = j - 1; k >= 0; k--)
					{
						var precedingClass = t.GetLineBreakClass(codePoints[k]);
						if (IsCM(precedingClass)) continue;
						return precedingClass != LineBreakClass.BK
							&& precedingClass != LineBreakClass.CR
							&& precedingClass != LineBreakClass.LF
							&& precedingClass != LineBreakClass.NL
							&& precedingClass != LineBreakClass.OP
							&& precedingClass != LineBreakClass.QU
							&& precedingClass != LineBreakClass.GL
							&& precedingClass != LineBreakClass.SP
							&& precedingClass != LineBreakClass.ZW
							&& precedingClass != LineBreakClass.CB;
					}
				}
				break;
			}
			return true;
		}

		/// <summary>
		/// True only when the quote after the boundary is Pi, the base before it is East Asian (F,
		/// W or H), and the next non-mark after the quote is East Asian too. A quote at the end of
		/// the text gives false.
		/// </summary>
		private static unsafe bool CanBreakBeforeQU(
			in UnicodeTables t, int* codePoints, int length, int index,
			int afterCp, int effectiveCp)
		{
			if (t.GetGeneralCategory(afterCp) != GeneralCategory.Pi) return false;
			if (!IsEastAsianForLB19a(t.GetEastAsianWidth(effectiveCp))) return false;
			for (int j = index + 2; j < length; j++)
			{
				var nextEaw = t.GetEastAsianWidth(codePoints[j]);
				if (IsCM(t.GetLineBreakClass(codePoints[j]))) continue;
				return IsEastAsianForLB19a(nextEaw);
			}
			return false;
		}

		/// <summary>
		/// Mirrors CanBreakBeforeQU for a Pf quote at the base: the character after it and the
		/// nearest non-mark before it must both be East Asian.
		/// </summary>
		private static unsafe bool CanBreakAfterQU(
			in UnicodeTables t, int* codePoints, int effectiveIndex,
			int effectiveCp, int afterCp)
		{
			if (t.GetGeneralCategory(effectiveCp) != GeneralCategory.Pf) return false;
			if (!IsEastAsianForLB19a(t.GetEastAsianWidth(afterCp))) return false;
			for (int j = effectiveIndex - 1; j >= 0; j--)
			{
				var beforeEaw = t.GetEastAsianWidth(codePoints[j]);
				if (IsCM(t.GetLineBreakClass(codePoints[j]))) continue;
				return IsEastAsianForLB19a(beforeEaw);
			}
			return false;
		}

		/// <summary>
		/// Only the single code point before the hyphen is checked, without skipping marks.
		/// </summary>
		private static unsafe bool IsWordInitialHyphen(
			in UnicodeTables t, int* codePoints, int effectiveIndex)
		{
			if (effectiveIndex == 0) return true;
			var prior = ResolveClass(t.GetLineBreakClass(codePoints[effectiveIndex - 1]));
			return prior == LineBreakClass.BK
				|| prior == LineBreakClass.CR
				|| prior == LineBreakClass.LF
				|| prior == LineBreakClass.NL
				|| prior == LineBreakClass.SP
				|| prior == LineBreakClass.ZW
				|| prior == LineBreakClass.CB
				|| prior == LineBreakClass.GL;
		}

		private static unsafe bool IsHLBeforeHyphen(
			in UnicodeTables t, int* codePoints, int effectiveIndex)
		{
			for (int j = effectiveIndex - 1; j >= 0; j--)
			{
				var rcls = t.GetLineBreakClass(codePoints[j]);
				if (IsCM(rcls)) continue;
				return ResolveClass(rcls) == LineBreakClass.HL;
			}
			return false;
		}

		/// <summary>
		/// Returns false when the pair belongs to a number and must not break. The look-backs
		/// accept SY, IS, CL and CP between a digit and a postfix, so in "(12)%" the scan from ")"
		/// reaches "2" and keeps "%" attached. The CL/CP look-back does not skip marks and stops at
		/// OP, a line break or a space.
		/// </summary>
		private static unsafe bool CheckLB25(
			in UnicodeTables t, int* codePoints, int length, int index,
			int effectiveIndex, LineBreakClass before, LineBreakClass after)
		{
			if (before == LineBreakClass.NU && IsNumericAffix(after)) return false;
			if (IsNumericAffix(before) && after == LineBreakClass.NU) return false;
			if ((before == LineBreakClass.HY || before == LineBreakClass.IS) && after == LineBreakClass.NU)
				return false;
			if (before == LineBreakClass.NU
				&& (after == LineBreakClass.NU
					|| after == LineBreakClass.SY
					|| after == LineBreakClass.IS))
			{
				return false;
			}

			if (before == LineBreakClass.SY && after == LineBreakClass.NU)
			{
				for (int j = effectiveIndex - 1; j >= 0; j--)
				{
					var rcls = t.GetLineBreakClass(codePoints[j]);
					if (IsCM(rcls)) continue;
					if (rcls == LineBreakClass.NU) return false;
					if (rcls != LineBreakClass.SY && rcls != LineBreakClass.IS) break;
				}
			}

			if (IsNumericAffix(after))
			{
				for (int j = effectiveIndex; j >= 0; j--)
				{
					var rcls = t.GetLineBreakClass(codePoints[j]);
					if (IsCM(rcls)) continue;
					if (rcls == LineBreakClass.NU) return false;
					if (rcls != LineBreakClass.SY
						&& rcls != LineBreakClass.IS
						&& rcls != LineBreakClass.CL
						&& rcls != LineBreakClass.CP)
					{
						break;
					}
				}
			}

			if ((before == LineBreakClass.CL || before == LineBreakClass.CP) && IsNumericAffix(after))
			{
				for (int j = effectiveIndex - 1; j >= 0; j--)
				{
					var rcls = t.GetLineBreakClass(codePoints[j]);
					if (rcls == LineBreakClass.NU) return false;
					if (rcls == LineBreakClass.OP
						|| rcls == LineBreakClass.BK
						|| rcls == LineBreakClass.CR
						|| rcls == LineBreakClass.LF
						|| rcls == LineBreakClass.NL
						|| rcls == LineBreakClass.SP)
					{
						break;
					}
				}
			}

			// PR or PO before OP stays attached when a digit appears before the next closing
			// bracket or line break, as in "$(5)".
			if (IsNumericAffix(before) && after == LineBreakClass.OP)
			{
				for (int j = index + 2; j < length; j++)
				{
					var rcls = t.GetLineBreakClass(codePoints[j]);
					if (rcls == LineBreakClass.NU) return false;
					if (rcls == LineBreakClass.CL
						|| rcls == LineBreakClass.CP
						|| rcls == LineBreakClass.BK
						|| rcls == LineBreakClass.CR
						|| rcls == LineBreakClass.LF
						|| rcls == LineBreakClass.NL)
					{
						break;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Returns false where Brahmic aksara sequences must not break: AP before an aksara, an
		/// aksara before a virama, a virama between aksaras, and a dotted circle used as an aksara
		/// base.
		/// </summary>
		private static unsafe bool CheckLB28a(
			in UnicodeTables t, int* codePoints, int length, int index,
			int effectiveIndex, LineBreakClass before, LineBreakClass after,
			LineBreakClass beforeRaw, LineBreakClass effectiveBeforeRaw,
			int beforeCp, int afterCp, int effectiveCp)
		{
			if (before == LineBreakClass.AP && IsAksara(after)) return false;
			if (IsAksara(before) && IsVirama(after)) return false;
			if (before == LineBreakClass.VI && IsAksara(after))
			{
				for (int j = effectiveIndex - 1; j >= 0; j--)
				{
					var rcls = t.GetLineBreakClass(codePoints[j]);
					if (IsCM(rcls)) continue;
					if (!(IsAksara(rcls) || rcls == LineBreakClass.VI)) break;
					return false;
				}
			}

			// For a mark before an aksara that is followed by a virama, in the listed scripts, a
			// break is allowed only if the base is preceded by a virama carrying a mark; every
			// other case returns false.
			if (beforeRaw == LineBreakClass.CM
				&& IsAksara(after)
				&& IsAksara(effectiveBeforeRaw)
				&& IsBrahmicForLB28a(in t, beforeCp)
				&& IsVirama(LookAheadGetClass(in t, codePoints, length, index + 2)))
			{
				bool sawCM = false;
				for (int j = effectiveIndex - 1; j >= 0; j--)
				{
					var rcls = t.GetLineBreakClass(codePoints[j]);
					if (IsCM(rcls))
					{
						sawCM = true;
						continue;
					}
					if (!(IsVirama(rcls) && sawCM)) break;
					return true;
				}
				return false;
			}

			if (before == LineBreakClass.AP && IsDottedCircle(afterCp)) return false;
			if (IsDottedCircle(effectiveCp) && IsVirama(after)) return false;
			// A boundary after a raw VI stays closed when the nearest non-mark before it is an
			// aksara or the U+25CC dotted circle.
			if (beforeRaw == LineBreakClass.VI)
			{
				for (int j = index - 1; j >= 0; j--)
				{
					var rcls = t.GetLineBreakClass(codePoints[j]);
					if (IsCM(rcls)) continue;
					if (!(IsAksara(rcls) || IsDottedCircle(codePoints[j]))) break;
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Copies the table struct once and carries the after class forward, so the loop looks up
		/// each code point's raw class once; the helpers still do their own lookups. With length 1
		/// the loop does not run and only slots 0 and 1 are written.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[BurstCompile(CompileSynchronously = true)]
		private static unsafe void ResolveEntry(
			int* codePoints,
			int length,
			UnicodeTables* tables,
			byte* outBreaks)
		{
			var t = *tables;

			outBreaks[0] = (byte)LineBreakType.None;
			outBreaks[length] = (byte)LineBreakType.Mandatory;

			var beforeClass = t.GetLineBreakClass(codePoints[0]);
			for (int i = 0; i < length - 1; i++)
			{
				var afterClass = t.GetLineBreakClass(codePoints[i + 1]);
				outBreaks[i + 1] = (byte)GetBreakTypeCore(
					in t, codePoints, length, i, beforeClass, afterClass);
				beforeClass = afterClass;
			}
		}
	}
}
