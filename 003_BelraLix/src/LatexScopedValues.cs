/*
 * Emits nested scoped values as non-overlapping ranges. When a new declaration arrives, the
 * enclosing value's range is cut off at it, and when the inner scope ends, the enclosing value
 * resumes from that end. For example, an outer value declared with start 5 and end 100, then an
 * inner one declared at 40 with start 45 and end 60, emit 5..40, 45..60 and 60..100. Callers
 * declare in increasing position order and call Finish to flush what remains. Every range carries
 * the shared payload.
 */
namespace BelraLix
{
    /// <summary>
    /// Emits scoped LaTeX values as first-unclosed-wins ranges. The stack order is the
    /// empty-group delimiter order: the earliest declaration becomes the outermost falloff.
    /// </summary>
    sealed class LatexScopedValues
    {
        struct Entry
        {
            public string parameter;
            public int end;
            public bool unclosed;
        }

        PooledBuffer<Entry> stack;
        readonly object payload;
        /// <summary>
        /// Start of the span not yet emitted for the entry on top of the stack.
        /// </summary>
        int segmentStart;

        public LatexScopedValues(object payload = null)
        {
            this.payload = payload;
        }

        public void Reset()
        {
            PooledBuffer.Clear(ref stack);
            segmentStart = 0;
        }

        void CloseBefore(int index, PooledList<ParsedRange> results)
        {
            // Pops every scope ending at or before `index`, emitting its remaining span; the entry
            // beneath then resumes at the popped end.
            while (stack.count > 0 && stack[stack.count - 1].end <= index)
            {
                var closing = stack[stack.count - 1];
                Emit(segmentStart, closing.end, closing, results);
                PooledBuffer.RemoveAt(ref stack, stack.count - 1);
                segmentStart = closing.end;
            }
        }

        public void Declare(int declaration, int start, int end, string parameter, PooledList<ParsedRange> results, bool unclosed = false)
        {
            CloseBefore(declaration, results);

            // Adjacent redeclaration keeps a valid outer scope before the falloff.
            if (stack.count > 0)
            {
                var outer = stack[stack.count - 1];
                Emit(segmentStart, declaration, outer, results);
                // A redeclaration ending at the same place replaces the outer entry, so it never
                // resumes after the new one.
                if (outer.end == end)
                    PooledBuffer.RemoveAt(ref stack, stack.count - 1);
            }

            PooledBuffer.Add(ref stack, new Entry { parameter = parameter, end = end, unclosed = unclosed });
            segmentStart = start;
        }

        public void Finish(PooledList<ParsedRange> results)
        {
            // `int.MaxValue` closes every remaining scope.
            CloseBefore(int.MaxValue, results);
        }

        void Emit(int start, int end, in Entry entry, PooledList<ParsedRange> results)
        {
            // Zero-length segments, such as a declaration placed right at `segmentStart`, emit
            // nothing.
            if (end > start)
                results.Add(new ParsedRange(start, end, entry.parameter) { unclosed = entry.unclosed, payload = payload });
        }
    }
}
