using System;
using Unity.Burst;

namespace BelraLix
{
	internal sealed class ScriptAnalyzer
	{
		private readonly UnicodeDataProvider dataProvider;

		public ScriptAnalyzer(UnicodeDataProvider dataProvider) =>
			this.dataProvider = dataProvider ?? throw new ArgumentNullException(nameof(dataProvider));

		public unsafe void Analyze(ReadOnlySpan<int> codepoints, UnicodeScript[] result)
		{
			// Only the first codepoints.Length entries are written, and a longer buffer keeps its
			// tail.
			if (result.Length < codepoints.Length)
				throw new ArgumentException("Result buffer too small", nameof(result));

			int length = codepoints.Length;
			if (length == 0)
				return;

			fixed (int* scalars = &codepoints.GetPinnableReference())
			fixed (UnicodeScript* scripts = result)
			{
				// The cast writes one byte per entry, so UnicodeScript must stay byte-backed.
				UniTextScriptBurst.Resolve(scalars, length, dataProvider.Tables, (byte*)scripts);
			}
		}
	}

	/// <summary>
	/// Burst-compiled Script resolution. Each codepoint is looked up in the script table,
	/// then <c>Common</c> and <c>Inherited</c> list entries (punctuation, digits, whitespace,
	/// combining marks) adopt the Script of their nearest resolved neighbour so shaping and fallback
	/// choose one font per run: a letter resolves on its own, and a trailing <c>"."</c> or
	/// <c>"123"</c> joins the letter before it. Runs with no resolved neighbour on either side —
	/// pure punctuation, for instance — keep <c>Common</c>.
	/// </summary>
	[BurstCompile]
	internal static class UniTextScriptBurst
	{
		internal static unsafe void Resolve(int* codePoints, int length, UnicodeTables* tables, byte* outScripts) => ResolveEntry(codePoints, length, tables, outScripts);

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		[BurstCompile(CompileSynchronously = true)]
		internal static unsafe void ResolveEntry(int* codePoints, int length, UnicodeTables* tables, byte* outScripts)
		{
			var scriptTable = tables->script;
			for (int i = 0; i < length; i++)
			{
				outScripts[i] = scriptTable.Get(codePoints[i]);
			}

			// Forward: Common and Inherited adopt the nearest preceding resolved script.
			byte current = 0;
			for (int i = 0; i < length; i++)
			{
				byte value = outScripts[i];
				if (value == (byte)UnicodeScript.Common || value == (byte)UnicodeScript.Inherited)
				{
					if (current != 0)
						outScripts[i] = current;
					continue;
				}

				current = value;
			}

			// Backward: leading Common and Inherited adopt the following resolved script ("(1812").
			current = 0;
			for (int i = length - 1; i >= 0; i--)
			{
				byte value = outScripts[i];
				if (value == (byte)UnicodeScript.Common || value == (byte)UnicodeScript.Inherited)
				{
					if (current != 0)
						outScripts[i] = current;
					continue;
				}

				current = value;
			}
		}
	}
}
