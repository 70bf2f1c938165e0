/*
 * Keeps one lazily created set of BiDi working arrays per thread and hands it out through Get,
 * which reallocates only when the requested length exceeds the current capacity; callers must
 * bound their work by the length they asked for, since the arrays may be longer.
 */
using System;

namespace BelraLix
{
	/// <summary>
	/// Per-thread scratch buffers for one BiDi invocation. The buffers grow
	/// monotonically and slots are not cleared between uses.
	/// </summary>
	internal sealed class BidiScratch
	{
		public byte[] bidiClasses;
		public byte[] originalClasses;
		public int[] isolateToPdi;
		public int[] pdiToIsolate;
		public int[] isolateStack;
		public BidiLevelRun[] levelRuns;
		public int[] runIndexByPosition;
		public int[] sequenceIndices;
		public BidiIsoSeq[] sequences;
		public BidiBracketPair[] bracketPairs;
		public BidiParagraph[] paragraphsOut;

		private int capacity;

		[ThreadStatic] private static BidiScratch tls;

		public static void ReleaseThreadScratch() => tls = null;

		public static BidiScratch Get(int length)
		{
			var scratch = tls ?? (tls = new BidiScratch());
			if (scratch.capacity < length) scratch.Grow(length);
			return scratch;
		}

		private void Grow(int length)
		{
			// Doubles from 64 unless the request is larger: requests of 10, 100 and then 300 give
			// 64, 128 and 300. The arrays are replaced, not copied.
			int cap = Math.Max(length, capacity == 0 ? 64 : capacity * 2);
			bidiClasses = new byte[cap];
			originalClasses = new byte[cap];
			isolateToPdi = new int[cap];
			pdiToIsolate = new int[cap];
			isolateStack = new int[cap];
			levelRuns = new BidiLevelRun[cap];
			runIndexByPosition = new int[cap];
			sequenceIndices = new int[cap];
			sequences = new BidiIsoSeq[cap];
			bracketPairs = new BidiBracketPair[cap];
			paragraphsOut = new BidiParagraph[cap];
			capacity = cap;
		}
	}
}
