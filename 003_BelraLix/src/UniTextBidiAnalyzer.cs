using System;
using System.Runtime.CompilerServices;

namespace BelraLix
{
	/// <summary>
	/// A paragraph's inclusive index range and its base embedding level.
	/// </summary>
	internal readonly struct BidiParagraph
	{
		public readonly int startIndex;
		public readonly int endIndex;
		public readonly byte baseLevel;
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public BidiParagraph(int startIndex, int endIndex, byte baseLevel)
		{ this.startIndex = startIndex; this.endIndex = endIndex; this.baseLevel = baseLevel; }

		public BidiDirection Direction
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => (baseLevel & 1) != 0 ? BidiDirection.RightToLeft : BidiDirection.LeftToRight;
		}

		public int Length
		{
			// endIndex is inclusive, e.g. indices 3 to 7 give a length of 5.
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => endIndex - startIndex + 1;
		}
	}

	internal readonly struct BidiResult
	{
		public readonly byte[] levels;
		public readonly int levelsLength;
		public readonly BidiParagraph[] paragraphs;
		public readonly int paragraphCount;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public BidiResult(byte[] levels, BidiParagraph[] paragraphs)
		{
			this.levels = levels;
			// A null array counts as empty, so HasRtlContent and ParagraphsSpan see nothing.
			this.levelsLength = levels != null ? levels.Length : 0;
			this.paragraphs = paragraphs;
			this.paragraphCount = paragraphs != null ? paragraphs.Length : 0;
		}

		/// <summary>
		/// The counts may be smaller than the arrays, and only the first levelsLength and
		/// paragraphCount entries are read. Counts larger than the arrays make AsSpan or the level
		/// scan throw.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public BidiResult(byte[] levels, int levelsLength, BidiParagraph[] paragraphs, int paragraphCount)
		{
			this.levels = levels;
			this.levelsLength = levelsLength;
			this.paragraphs = paragraphs;
			this.paragraphCount = paragraphCount;
		}

		/// <summary>
		/// Document direction: the first paragraph's base direction, left-to-right when there is none.
		/// </summary>
		public BidiDirection Direction
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => paragraphCount > 0 ? paragraphs[0].Direction : BidiDirection.LeftToRight;
		}

		/// <summary>
		/// View over the first <see cref="paragraphCount"/> entries of <see cref="paragraphs"/>.
		/// </summary>
		public ReadOnlySpan<BidiParagraph> ParagraphsSpan
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => paragraphs != null ? paragraphs.AsSpan(0, paragraphCount) : ReadOnlySpan<BidiParagraph>.Empty;
		}

		/// <summary>True if any character landed on a right-to-left level (odd embedding level).</summary>
		public bool HasRtlContent
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get
			{
				var byteLevels = levels;
				// The scan stops at levelsLength rather than the array length, and no levels gives
				// false.
				for (int i = 0; i < levelsLength; i++)
				{
					if ((byteLevels[i] & 1) != 0) return true;
				}
				return false;
			}
		}
	}
}
