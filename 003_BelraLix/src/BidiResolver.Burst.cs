/*
 * Computes Unicode Bidirectional Algorithm embedding levels for a buffer of code points, working
 * only through caller-supplied pointers so the whole pass can run under Burst. ResolveEntry looks
 * up a class for each code point, splits the text into paragraphs at paragraph separators and
 * picks each paragraph's base level. It then either returns the base levels unchanged or runs the
 * full pipeline: explicit levels for all paragraphs, then per paragraph the isolating run
 * sequences followed by weak types, paired brackets and neutrals, then implicit levels and finally
 * line rule L1. The stages share two class arrays: bidiClasses, which each stage rewrites in
 * place, and originalClasses, which keeps the classes as first looked up. They also share a
 * Scratch bundle of buffers that each paragraph's sequence build overwrites, which is what fixes
 * the order of the per-paragraph stages.
 */
using System.Runtime.CompilerServices;
using Unity.Burst;

namespace BelraLix
{
    [BurstCompile]
    internal static partial class UniTextBidiBurst
    {
        /// <summary>
        /// Forwards every argument unchanged to ResolveEntry. The per-position buffers are indexed
        /// by code point position with no length checks, so each needs room for at least length
        /// entries.
        /// </summary>
        internal static unsafe void Resolve(
            int* codePoints, int length, int paragraphDirection,
            UnicodeTables* tables,
            byte* bidiClasses, byte* originalClasses,
            int* isolateToPdi, int* pdiToIsolate, int* isolateStack,
            BidiLevelRun* levelRuns, int* runIndexByPosition, int* sequenceIndices, BidiIsoSeq* sequences, BidiBracketPair* bracketPairs,
            byte* outLevels, BidiParagraph* outParagraphs, int* outParagraphCount)
        {
            ResolveEntry(
                codePoints, length, paragraphDirection, tables,
                bidiClasses, originalClasses,
                isolateToPdi, pdiToIsolate, isolateStack,
                levelRuns, runIndexByPosition, sequenceIndices, sequences, bracketPairs,
                outLevels, outParagraphs, outParagraphCount);
        }

        /// <summary>
        /// Entry point for the whole resolution. paragraphDirection 0 or 1 forces that base level
        /// on every paragraph; any other value detects the base level per paragraph, falling back
        /// to 1 when the value is 3 and to 0 otherwise. For example, direction 2 on text with no
        /// strong character gives base 0, while direction 3 gives base 1. The paragraph count is
        /// zeroed first, so empty input reports no paragraphs.
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static unsafe void ResolveEntry(
            int* codePoints, int length, int paragraphDirection,
            UnicodeTables* tables,
            byte* bidiClasses, byte* originalClasses,
            int* isolateToPdi, int* pdiToIsolate, int* isolateStack,
            BidiLevelRun* levelRuns, int* runIndexByPosition, int* sequenceIndices, BidiIsoSeq* sequences, BidiBracketPair* bracketPairs,
            byte* outLevels, BidiParagraph* outParagraphs, int* outParagraphCount)
        {
            *outParagraphCount = 0;
            // Empty input returns here, so outLevels is left untouched and outParagraphs stays
            // empty.
            if (length == 0)
                return;

            // The tables are copied by value once, so the lookups below and the bracket stage read
            // a local copy rather than going through the pointer.
            UnicodeTables t = *tables;
            // Bundles the scratch pointers so that helpers take a single in parameter. Only the
            // pointers are copied, so every write a helper makes lands in the caller's buffers.
            Scratch s = new Scratch
            {
                bidiClasses = bidiClasses,
                originalClasses = originalClasses,
                isolateToPdi = isolateToPdi,
                pdiToIsolate = pdiToIsolate,
                isolateStack = isolateStack,
                levelRuns = levelRuns,
                runIndexByPosition = runIndexByPosition,
                sequenceIndices = sequenceIndices,
                sequences = sequences,
                bracketPairs = bracketPairs,
            };

            // Collects one bit per class seen in the input, keyed by the class's numeric value.
            // The fast-path test below uses it.
            uint bidiClassMask = 0;
            for (int i = 0; i < length; i++)
            {
                int r = codePoints[i];
                // The uint cast sends negative values above the limit too, so any value outside
                // the code point range is looked up as U+FFFD. The codePoints buffer itself is not
                // modified, and the bracket stage later reads the raw value.
                if ((uint)r > 0x10FFFFu) r = 0xFFFD;
                BidiClass bc = t.GetBidiClass(r);
                bidiClasses[i] = (byte)bc;
                // A copy is kept because bidiClasses is rewritten by nearly every later stage. The
                // bracket-mark step and rule L1 need the classes as first looked up.
                originalClasses[i] = (byte)bc;
                bidiClassMask |= (1U << (byte)bc);
            }

            int paragraphCount;
            // Values 0 and 1 are taken as an explicit base level. Every other value, including
            // negatives, goes to detection.
            if (paragraphDirection >= 0 && paragraphDirection < 2)
            {
                paragraphCount = BuildParagraphsWithExplicitBaseLevel(
                    bidiClasses, length, (byte)paragraphDirection, outParagraphs);
            }
            else
            {
                // Only 3 selects an RTL fallback. Values such as 2 or -1 fall back to 0 when a
                // paragraph has no strong character.
                paragraphCount = BuildParagraphs(
                    bidiClasses, length,
                    fallbackLevel: paragraphDirection == 3 ? (byte)1 : (byte)0,
                    outParagraphs);
            }

            // Levels are cleared up front because the fast path below returns them as they stand.
            for (int i = 0; i < length; i++)
                outLevels[i] = 0;

            // Every base level produced above is 0 or 1. So when no class in the mask was seen and
            // no paragraph is odd, every character's level is 0, the zeros already written are the
            // answer, and the full pipeline is skipped.
            bool useBaseLevels = (bidiClassMask & BidiComplexityMask) == 0u;
            if (useBaseLevels)
            {
                for (int p = 0; p < paragraphCount; p++)
                {
                    if ((outParagraphs[p].baseLevel & 1) != 0)
                    {
                        useBaseLevels = false;
                        break;
                    }
                }
            }
            if (useBaseLevels)
            {
                *outParagraphCount = paragraphCount;
                return;
            }

            // Explicit levels are resolved for every paragraph first. All later stages read these
            // levels.
            for (int p = 0; p < paragraphCount; p++)
            {
                BidiParagraph para = outParagraphs[p];
                ResolveExplicitLevelsForParagraph(
                    para.startIndex, para.endIndex, para.baseLevel, bidiClasses, outLevels);
            }

            // Run sequences, weak types, brackets and neutrals run paragraph by paragraph.
            // BuildIsolatingRunSequences refills sequences and sequenceIndices from index 0, so
            // one paragraph's stages must finish before the next build. Weak types come before
            // brackets because pairing only looks at characters still ON after W6, and brackets
            // come before neutrals so N0 results feed N1/N2.
            for (int p = 0; p < paragraphCount; p++)
            {
                BidiParagraph para = outParagraphs[p];
                int sequenceCount = BuildIsolatingRunSequences(
                    para.startIndex, para.endIndex, para.baseLevel, in s, outLevels);

                ResolveWeakTypesWithSequences(sequenceCount, in s);

                ResolvePairedBracketsForParagraph(sequenceCount, in t, in s, codePoints);

                ResolveNeutralTypesWithSequences(sequenceCount, in s);
            }

            // Implicit levels need the final strong and number classes, so this runs only after
            // every paragraph's neutrals are resolved.
            for (int p = 0; p < paragraphCount; p++)
            {
                BidiParagraph para = outParagraphs[p];
                ResolveImplicitLevelsForParagraph(
                    para.startIndex, para.endIndex, bidiClasses, outLevels);
            }

            // Rule L1 runs last because it overwrites levels already computed. It reads
            // originalClasses because bidiClasses no longer holds separators and whitespace as
            // looked up.
            for (int p = 0; p < paragraphCount; p++)
            {
                BidiParagraph para = outParagraphs[p];
                ApplyLineBreakRuleL1ForParagraph(
                    originalClasses, para.startIndex, para.endIndex,
                    para.baseLevel, outLevels);
            }

            *outParagraphCount = paragraphCount;
        }

        // ================================================================
        // Paragraph building (UAX#9 §3.3.1)
        // ================================================================

        private static unsafe int BuildParagraphs(
            byte* bidiClasses, int length, byte fallbackLevel,
            BidiParagraph* paragraphs)
        {
            // Each ParagraphSeparator ends its own paragraph (endIndex is the separator's
            // position) but is left out of the base-level scan. Example: classes L B R give [0..1]
            // with base 0 and [2..2] with base 1. paragraphs receives at most one entry per
            // separator plus one.
            int count = 0;
            int paragraphStart = 0;

            for (int i = 0; i < length; i++)
            {
                if (bidiClasses[i] == (byte)BidiClass.ParagraphSeparator)
                {
                    byte paragraphBaseLevel = ComputeParagraphBaseLevel(
                        bidiClasses, paragraphStart, i - 1, fallbackLevel);
                    paragraphs[count++] = new BidiParagraph(paragraphStart, i, paragraphBaseLevel);
                    paragraphStart = i + 1;
                }
            }

            // Text that ends in a separator gets no empty trailing paragraph. Only remaining
            // content opens a last one.
            if (paragraphStart < length)
            {
                byte paragraphBaseLevel = ComputeParagraphBaseLevel(
                    bidiClasses, paragraphStart, length - 1, fallbackLevel);
                paragraphs[count++] = new BidiParagraph(paragraphStart, length - 1, paragraphBaseLevel);
            }

            return count;
        }

        private static unsafe int BuildParagraphsWithExplicitBaseLevel(
            byte* bidiClasses, int length, byte givenBaseLevel,
            BidiParagraph* paragraphs)
        {
            // Same split as BuildParagraphs, but every paragraph takes the given level without
            // scanning for strong characters.
            int count = 0;
            int paragraphStart = 0;

            for (int i = 0; i < length; i++)
            {
                if (bidiClasses[i] == (byte)BidiClass.ParagraphSeparator)
                {
                    paragraphs[count++] = new BidiParagraph(paragraphStart, i, givenBaseLevel);
                    paragraphStart = i + 1;
                }
            }

            if (paragraphStart < length)
                paragraphs[count++] = new BidiParagraph(paragraphStart, length - 1, givenBaseLevel);

            return count;
        }

        private static unsafe byte ComputeParagraphBaseLevel(
            byte* bidiClasses, int start, int end, byte fallbackLevel)
        {
            // Implements P2/P3: the first L, R or AL found outside any isolate decides the level.
            // Characters between an isolate initiator and its PDI are skipped, so LRI R PDI L
            // gives 0.
            int isolateDepth = 0;

            for (int i = start; i <= end; i++)
            {
                BidiClass bc = (BidiClass)bidiClasses[i];
                if (bc == BidiClass.LeftToRightIsolate ||
                    bc == BidiClass.RightToLeftIsolate ||
                    bc == BidiClass.FirstStrongIsolate)
                {
                    isolateDepth++;
                }
                else if (bc == BidiClass.PopDirectionalIsolate)
                {
                    // A PDI with no open isolate is ignored rather than driving the depth
                    // negative, which would wrongly hide the characters after it.
                    if (isolateDepth > 0)
                        isolateDepth--;
                }
                else if (isolateDepth <= 0)
                {
                    if (bc == BidiClass.LeftToRight) return 0;
                    if (bc == BidiClass.RightToLeft || bc == BidiClass.ArabicLetter) return 1;
                }
            }

            // Reached when no strong character stands outside an isolate, including an empty
            // range.
            return fallbackLevel;
        }

        private const int MaxExplicitLevel = 125;       // UAX#9: max_depth bound
        private const int EmbeddingStackSize = 127;     // 125 + 2 overflow (UAX#9 §3.3.2)
        private const int MaxPairingDepth = 63;         // BD16
        /// <summary>
        /// Bit set over BidiClass values. It is compared against the mask of classes seen in
        /// ResolveEntry, and any overlap forces the full pipeline.
        /// </summary>
        private const uint BidiComplexityMask = 0x7FC046u;

        // ================================================================
        // Explicit levels (UAX#9 §3.3.2, rules X1-X8)
        // ================================================================

        private static unsafe void ResolveExplicitLevelsForParagraph(
            int start, int end, byte baseLevel,
            byte* bidiClasses, byte* levels)
        {
            // Directional status stack for X1–X8. Entry 0 holds the paragraph level and is never
            // popped, because both pop helpers stop at depth 1.
            EmbeddingState* stack = stackalloc EmbeddingState[EmbeddingStackSize];
            int stackDepth = 1;
            // Override status 0 means no override. The paragraph itself starts neither overridden
            // nor inside an isolate.
            stack[0] = new EmbeddingState { level = baseLevel, overrideStatus = 0, isIsolate = false };
            byte currentLevel = baseLevel;
            sbyte overrideStatus = 0;
            int overflowIsolateCount = 0;
            int overflowEmbeddingCount = 0;

            for (int i = start; i <= end; i++)
            {
                BidiClass bc = (BidiClass)bidiClasses[i];
                // Each character first receives the level in effect before it. Embedding, override
                // and isolate initiators therefore keep the outer level, while PDF and PDI
                // overwrite theirs after popping below.
                levels[i] = currentLevel;

                switch (bc)
                {
                    case BidiClass.LeftToRightEmbedding:
                        PushEmbedding(stack, ref stackDepth, ref currentLevel, ref overrideStatus,
                            ref overflowIsolateCount, ref overflowEmbeddingCount, isRtl: false, 0);
                        // Per X9, embedding and override controls become BN so later stages pass
                        // over them. Their level has already been recorded.
                        bidiClasses[i] = (byte)BidiClass.BoundaryNeutral;
                        break;
                    case BidiClass.RightToLeftEmbedding:
                        PushEmbedding(stack, ref stackDepth, ref currentLevel, ref overrideStatus,
                            ref overflowIsolateCount, ref overflowEmbeddingCount, isRtl: true, 0);
                        bidiClasses[i] = (byte)BidiClass.BoundaryNeutral;
                        break;
                    case BidiClass.LeftToRightOverride:
                        PushEmbedding(stack, ref stackDepth, ref currentLevel, ref overrideStatus,
                            ref overflowIsolateCount, ref overflowEmbeddingCount, isRtl: false, 1);
                        bidiClasses[i] = (byte)BidiClass.BoundaryNeutral;
                        break;
                    case BidiClass.RightToLeftOverride:
                        // Status 2 marks an RTL override, and LRO above uses 1. The default branch
                        // below turns these into R and L classes.
                        PushEmbedding(stack, ref stackDepth, ref currentLevel, ref overrideStatus,
                            ref overflowIsolateCount, ref overflowEmbeddingCount, isRtl: true, 2);
                        bidiClasses[i] = (byte)BidiClass.BoundaryNeutral;
                        break;
                    case BidiClass.PopDirectionalFormat:
                        PopEmbedding(stack, ref stackDepth, ref currentLevel, ref overrideStatus,
                            ref overflowIsolateCount, ref overflowEmbeddingCount);
                        // PDF takes the level restored by the pop. When the pop is a no-op, that
                        // is simply the current level again.
                        levels[i] = currentLevel;
                        bidiClasses[i] = (byte)BidiClass.BoundaryNeutral;
                        break;
                    case BidiClass.LeftToRightIsolate:
                        // Isolate initiators keep their class. Later stages use it to match them
                        // with PDIs and to link level runs.
                        PushIsolate(stack, ref stackDepth, ref currentLevel, ref overrideStatus,
                            ref overflowIsolateCount, isRtl: false);
                        break;
                    case BidiClass.RightToLeftIsolate:
                        PushIsolate(stack, ref stackDepth, ref currentLevel, ref overrideStatus,
                            ref overflowIsolateCount, isRtl: true);
                        break;
                    case BidiClass.FirstStrongIsolate:
                        // The scan looks at raw classes after i. This pass has only rewritten
                        // positions up to i, so overrides inside the isolate do not affect the
                        // choice.
                        bool fsiIsRtl = ResolveFirstStrongIsolateDirection(i, end, bidiClasses);
                        PushIsolate(stack, ref stackDepth, ref currentLevel, ref overrideStatus,
                            ref overflowIsolateCount, fsiIsRtl);
                        break;
                    case BidiClass.PopDirectionalIsolate:
                        PopIsolate(stack, ref stackDepth, ref currentLevel, ref overrideStatus,
                            ref overflowIsolateCount, ref overflowEmbeddingCount);
                        // PDI takes the level restored by PopIsolate, matching the level of its
                        // initiator when they pair.
                        levels[i] = currentLevel;
                        break;
                    default:
                        // Under an override, every class reaching this branch becomes L or R
                        // except BN, B and S. Isolate controls are handled by the cases above and
                        // keep their class.
                        if (overrideStatus == 1)
                        {
                            if (bc != BidiClass.BoundaryNeutral && bc != BidiClass.ParagraphSeparator && bc != BidiClass.SegmentSeparator)
                                bidiClasses[i] = (byte)BidiClass.LeftToRight;
                        }
                        else if (overrideStatus == 2)
                        {
                            if (bc != BidiClass.BoundaryNeutral && bc != BidiClass.ParagraphSeparator && bc != BidiClass.SegmentSeparator)
                                bidiClasses[i] = (byte)BidiClass.RightToLeft;
                        }
                        break;
                }
            }
        }

        private static unsafe void PushEmbedding(
            EmbeddingState* stack, ref int stackDepth,
            ref byte currentLevel, ref sbyte overrideStatus,
            ref int overflowIsolateCount, ref int overflowEmbeddingCount,
            bool isRtl, sbyte overrideClass)
        {
            // While any overflow is pending, the embedding is not pushed. It is counted as an
            // overflow embedding only when no isolate overflow exists, so PopEmbedding can balance
            // it later.
            if (overflowIsolateCount > 0 || overflowEmbeddingCount > 0)
            {
                if (overflowIsolateCount == 0) overflowEmbeddingCount++;
                return;
            }

            // The next odd or even level above the current one. From 0, RTL gives 1 and LTR gives
            // 2; from 1, RTL gives 3 and LTR gives 2; from 2, RTL gives 3 and LTR gives 4.
            byte newLevel;
            if (isRtl)
                newLevel = (byte)((currentLevel + 1) | 1);
            else
                newLevel = (byte)((currentLevel + 2) & ~1);

            // Levels past 125 overflow, and the stack-size check keeps writes inside the
            // stackalloc buffer.
            if (newLevel > MaxExplicitLevel || stackDepth >= EmbeddingStackSize)
            {
                overflowEmbeddingCount++;
                return;
            }

            stack[stackDepth] = new EmbeddingState { level = newLevel, overrideStatus = overrideClass, isIsolate = false };
            stackDepth++;
            currentLevel = newLevel;
            overrideStatus = overrideClass;
        }

        private static unsafe void PopEmbedding(
            EmbeddingState* stack, ref int stackDepth,
            ref byte currentLevel, ref sbyte overrideStatus,
            ref int overflowIsolateCount, ref int overflowEmbeddingCount)
        {
            // While an isolate overflow is pending, PDF does nothing. An overflowed embedding is
            // matched first, by decrementing its count, before any real entry is popped.
            if (overflowIsolateCount > 0) return;
            if (overflowEmbeddingCount > 0) { overflowEmbeddingCount--; return; }
            // With only the paragraph entry left, an unmatched PDF has no effect.
            if (stackDepth <= 1) return;

            // UAX#9 X7: PDF is a no-op if the last embedding entry was from an isolate.
            int topIdx = stackDepth - 1;
            if (stack[topIdx].isIsolate) return;

            // Drops the top entry and takes level and override from the entry now on top.
            stackDepth--;
            EmbeddingState restored = stack[stackDepth - 1];
            currentLevel = restored.level;
            overrideStatus = restored.overrideStatus;
        }

        private static unsafe void PushIsolate(
            EmbeddingState* stack, ref int stackDepth,
            ref byte currentLevel, ref sbyte overrideStatus,
            ref int overflowIsolateCount, bool isRtl)
        {
            // Once an isolate has overflowed, further initiators only raise the count, so their
            // PDIs can be matched against it in PopIsolate.
            if (overflowIsolateCount > 0)
            {
                overflowIsolateCount++;
                return;
            }

            byte newLevel;
            if (isRtl)
                newLevel = (byte)((currentLevel + 1) | 1);
            else
                newLevel = (byte)((currentLevel + 2) & ~1);

            if (newLevel > MaxExplicitLevel || stackDepth >= EmbeddingStackSize)
            {
                overflowIsolateCount++;
                return;
            }

            // An isolate entry starts with no override and is marked isIsolate. PDF refuses to pop
            // it, and PDI searches for it.
            stack[stackDepth] = new EmbeddingState { level = newLevel, overrideStatus = 0, isIsolate = true };
            stackDepth++;
            currentLevel = newLevel;
            overrideStatus = 0;
        }

        private static unsafe void PopIsolate(
            EmbeddingState* stack, ref int stackDepth,
            ref byte currentLevel, ref sbyte overrideStatus,
            ref int overflowIsolateCount, ref int overflowEmbeddingCount)
        {
            // A PDI first closes a pending overflowed isolate, leaving the stack unchanged.
            if (overflowIsolateCount > 0)
            {
                overflowIsolateCount--;
                return;
            }
            if (stackDepth <= 1) return;

            // UAX#9 X6a: search backwards for nearest isolate entry.
            int isolateStackIndex = -1;
            // Entries above the nearest isolate entry are embeddings opened inside the isolate.
            // The PDI closes all of them together with the isolate.
            for (int k = stackDepth - 1; k >= 1; k--)
            {
                if (stack[k].isIsolate) { isolateStackIndex = k; break; }
            }
            // No isolate entry below the top means the PDI is unmatched and changes nothing.
            if (isolateStackIndex == -1) return;

            // Cutting the depth to the isolate's index removes that entry and everything above it.
            // Example: stack [para, isolate, embedding] at depth 3 finds index 1, drops to depth 1
            // and restores the paragraph entry.
            stackDepth = isolateStackIndex;
            // Embeddings that overflowed inside the closed isolate cannot be matched any more, so
            // their count is cleared.
            overflowEmbeddingCount = 0;
            EmbeddingState restored = stack[stackDepth - 1];
            currentLevel = restored.level;
            overrideStatus = restored.overrideStatus;
        }

        /// <summary>
        /// UAX#9 BD9: Resolve First Strong Isolate direction.
        /// Skip to matching PDI, determine if first strong is RTL.
        /// </summary>
        private static unsafe bool ResolveFirstStrongIsolateDirection(
            int fsiIndex, int paragraphEnd, byte* bidiClasses)
        {
            // Depth 1 means directly inside this FSI. Strong characters inside nested isolates, at
            // depth 2 or more, are skipped.
            int isolateDepth = 1;

            for (int i = fsiIndex + 1; i <= paragraphEnd; i++)
            {
                BidiClass bc = (BidiClass)bidiClasses[i];

                if (bc == BidiClass.LeftToRightIsolate ||
                    bc == BidiClass.RightToLeftIsolate ||
                    bc == BidiClass.FirstStrongIsolate)
                    isolateDepth++;
                else if (bc == BidiClass.PopDirectionalIsolate)
                {
                    isolateDepth--;
                    // Reaching the FSI's own PDI with no strong character found resolves to LTR.
                    if (isolateDepth == 0) return false;
                }

                if (isolateDepth < 1) break;

                if (isolateDepth == 1)
                {
                    if (bc == BidiClass.LeftToRight) return false;
                    if (bc == BidiClass.RightToLeft || bc == BidiClass.ArabicLetter) return true;
                }
            }

            // Running off the paragraph end without a strong character also resolves to LTR.
            return false;
        }

        // ================================================================
        // Isolating run sequences (UAX#9 §3.3.3 — BD13)
        // ================================================================

        /// <summary>
        /// Matches isolate initiators with their PDIs (BD9), splits [start..end] into level runs
        /// (BD7) and chains the runs an initiator and its PDI connect into isolating run sequences
        /// (BD13), each with its sos and eos (X10). BN stands for what X9 removes: it never opens a
        /// run but rides in the run before it, or in the first run when it leads the paragraph.
        /// </summary>
        private static unsafe int BuildIsolatingRunSequences(
            int start, int end, byte baseLevel, in Scratch s, byte* levels)
        {
            // Paragraph-relative arrays are indexed by position minus start, so they need room for
            // the paragraph length only.
            byte* bc = s.bidiClasses;
            // Paragraph-relative: the matching PDI or initiator position, -1 for none.
            int* isolateToPdi = s.isolateToPdi;
            int* pdiToIsolate = s.pdiToIsolate;
            // Pairs isolate initiators with PDIs using a stack. Initiators still on the stack at
            // the end stay unmatched, and a PDI found with an empty stack stays unmatched too.
            // isolateStack needs room for the deepest nesting in the paragraph.
            int depth = 0;
            for (int i = start; i <= end; i++)
            {
                isolateToPdi[i - start] = -1;
                pdiToIsolate[i - start] = -1;
                BidiClass cls = (BidiClass)bc[i];
                if (IsIsolateInitiator(cls))
                {
                    // The stack holds absolute positions, which are converted to relative ones
                    // only when a pair is recorded.
                    s.isolateStack[depth++] = i;
                }
                else if (cls == BidiClass.PopDirectionalIsolate && depth > 0)
                {
                    int opener = s.isolateStack[--depth];
                    isolateToPdi[opener - start] = i;
                    pdiToIsolate[i - start] = opener;
                }
            }

            // Builds level runs over non-BN characters. A new run starts only where a non-BN
            // character's level differs from the current run's level.
            BidiLevelRun* runs = s.levelRuns;
            int runCount = 0;
            for (int i = start; i <= end; i++)
            {
                // BN never starts or ends a run. It stays inside whichever run it follows,
                // whatever level the explicit pass gave it.
                if (bc[i] == (byte)BidiClass.BoundaryNeutral) continue;
                if (runCount > 0 && runs[runCount - 1].level == levels[i]) continue;
                // The previous run is closed just before the new one, so BNs between them belong
                // to the earlier run.
                if (runCount > 0) runs[runCount - 1].end = i - 1;
                // The first run always starts at the paragraph start so that leading BNs are
                // covered. Every run provisionally extends to the paragraph end until the next one
                // closes it. Example: levels 0 0 1 1 0 with no BN give [s..s+1]@0, [s+2..s+3]@1
                // and [s+4..end]@0.
                runs[runCount] = new BidiLevelRun { start = runCount == 0 ? start : i, end = end, level = levels[i] };
                runCount++;
            }
            // A paragraph of BN alone is one run.
            if (runCount == 0)
                runs[runCount++] = new BidiLevelRun { start = start, end = end, level = levels[start] };
            // Maps each absolute position to its run. The chain loop below uses this to jump from
            // a PDI position to the run holding it.
            for (int r = 0; r < runCount; r++)
                for (int i = runs[r].start; i <= runs[r].end; i++)
                    s.runIndexByPosition[i] = r;

            // Both counts restart at 0 for each paragraph, which is why each paragraph's later
            // stages must finish before the next build.
            int sequenceCount = 0;
            int indexCount = 0;
            for (int r = 0; r < runCount; r++)
            {
                // A run with no non-BN character yields -1 here and is never skipped.
                int first = FirstNonBn(runs[r], bc);
                // A run opened by a matched PDI continues the sequence of its initiator.
                if (first >= 0 && pdiToIsolate[first - start] >= 0) continue;

                // The sequence's positions occupy sequenceIndices from indexStart onward, in text
                // order within each run and in chain order across runs.
                int indexStart = indexCount;
                int run = r;
                int last;
                // Appends the current run. If its last non-BN character is an initiator with a
                // matching PDI, the loop continues with the run holding that PDI, so text inside
                // the isolate is left out of this sequence.
                while (true)
                {
                    for (int i = runs[run].start; i <= runs[run].end; i++)
                        s.sequenceIndices[indexCount++] = i;
                    last = LastNonBn(runs[run], bc);
                    // The chain stops at a run that ends in something other than an initiator, in
                    // an unmatched initiator, or in BN only.
                    if (last < 0 || !IsIsolateInitiator((BidiClass)bc[last]) || isolateToPdi[last - start] < 0) break;
                    run = s.runIndexByPosition[isolateToPdi[last - start]];
                }

                // For BN-only runs there is no non-BN character, so the run's own start or end
                // stands in as the boundary position.
                int firstPosition = first >= 0 ? first : runs[r].start;
                int lastPosition = last >= 0 ? last : runs[run].end;
                s.sequences[sequenceCount++] = new BidiIsoSeq
                {
                    indexStart = indexStart,
                    indexLength = indexCount - indexStart,
                    sos = (byte)ComputeSequenceBoundaryType(start, end, baseLevel, firstPosition, true, bc, levels, isolateToPdi),
                    eos = (byte)ComputeSequenceBoundaryType(start, end, baseLevel, lastPosition, false, bc, levels, isolateToPdi),
                    level = runs[r].level,
                };
            }
            return sequenceCount;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static unsafe int FirstNonBn(in BidiLevelRun run, byte* bidiClasses)
        {
            // Returns -1 when every position in the run is BN.
            for (int i = run.start; i <= run.end; i++)
                if (bidiClasses[i] != (byte)BidiClass.BoundaryNeutral) return i;
            return -1;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static unsafe int LastNonBn(in BidiLevelRun run, byte* bidiClasses)
        {
            // Returns -1 when every position in the run is BN.
            for (int i = run.end; i >= run.start; i--)
                if (bidiClasses[i] != (byte)BidiClass.BoundaryNeutral) return i;
            return -1;
        }

        /// <summary>
        /// Computes sos/eos for a sequence occupying code positions [start..end] within a paragraph.
        /// Boundary searches do NOT cross paragraph boundaries (UAX#9 P2/P3):
        ///   previous is bounded to 'start'; next is bounded to 'end'.
        ///   At sequence edges with no non-BN partner, fall back to paragraphBaseLevel.
        /// isolateToPdiRelative: paragraph-local index, negative = no matching PDI.
        /// </summary>
        private static unsafe BidiClass ComputeSequenceBoundaryType(
            int start, int end, byte paragraphBaseLevel,
            int boundaryIndex /* this is a position index within [start..end] range */, bool isStart,
            byte* bidiClasses, byte* levels, int* isolateToPdiRelative)
        {
            // X10: the boundary type comes from the higher of this character's level and its
            // neighbour's level across the boundary. Searches stop at the paragraph edges and fall
            // back to the paragraph base level.
            byte chrLevel = levels[boundaryIndex];
            byte otrLevel = paragraphBaseLevel;   // fall back to paragraph level (UAX#9 §3.3.6)

            if (isStart)
            {
                // For sos, the neighbour is the nearest non-BN character before the sequence start
                // within the paragraph.
                for (int j = boundaryIndex - 1; j >= start; j--)
                {
                    if (bidiClasses[j] != (byte)BidiClass.BoundaryNeutral)
                    { otrLevel = levels[j]; break; }
                }
            }
            else
            {
                bool isIsolateInit = IsIsolateInitiator((BidiClass)bidiClasses[boundaryIndex]);
                // A sequence ending in an unmatched isolate initiator compares against the
                // paragraph base level, not against the next character.
                if (isIsolateInit && isolateToPdiRelative[boundaryIndex - start] < 0)
                {
                    otrLevel = paragraphBaseLevel;
                }
                else
                {
                    // Otherwise the neighbour is the nearest non-BN character after the boundary.
                    // A paragraph separator there counts as the base level.
                    for (int j = boundaryIndex + 1; j <= end; j++)
                    {
                        BidiClass bcJ = (BidiClass)bidiClasses[j];
                        if (bcJ == BidiClass.BoundaryNeutral)
                            continue;

                        if (bcJ == BidiClass.ParagraphSeparator)
                        {
                            otrLevel = paragraphBaseLevel;
                            break;
                        }

                        otrLevel = levels[j];
                        break;
                    }
                }
            }

            // Odd means R. Example: chrLevel 2 with a neighbour at 1 gives 2, so L; chrLevel 2
            // with a neighbour at 3 gives 3, so R.
            int boundaryLevel = chrLevel >= otrLevel ? chrLevel : otrLevel;
            return (boundaryLevel & 1) != 0 ? BidiClass.RightToLeft : BidiClass.LeftToRight;
        }

        // ================================================================
        // Weak type resolution (UAX#9 §3.3.4 — W1-W7) with per-sequence slices
        // ================================================================

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static unsafe int FindLastNonBnBefore(int beforeIndex, int start, byte* bidiClasses)
        {
            for (int j = beforeIndex - 1; j >= start; j--)
                if (bidiClasses[j] != (byte)BidiClass.BoundaryNeutral)
                    return j;
            return start;   // no predecessor inside paragraph → use paragraph start
        }

        private static unsafe void ResolveWeakTypesWithSequences(
            int seqCount,
            in Scratch s)
        {
            // Sequences are independent for W1–W7, so they run in build order.
            for (int seqIndex = 0; seqIndex < seqCount; seqIndex++)
                ResolveWeakTypesForSequence(s.sequences[seqIndex], in s);
        }

        /// <summary>
        /// Operates on the sequenceIndices slice for one isolating sequence.
        /// sos/eos are already resolved types stored directly on the sequence.
        /// </summary>
        private static unsafe void ResolveWeakTypesForSequence(BidiIsoSeq seq, in Scratch s)
        {
            // The rules below walk the sequence through its index slice. Characters inside
            // isolates that the sequence skips are never seen, and adjacent entries in the slice
            // may be far apart in the text.
            int* indices = s.sequenceIndices + seq.indexStart;
            int length = seq.indexLength;
            byte* bc = s.bidiClasses;
            BidiClass sos = (BidiClass)seq.sos;
            BidiClass eos = (BidiClass)seq.eos;

            // W1: NSM → type of previous character; BN is skipped
            BidiClass chrType = sos;
            // W1: each NSM copies the type of the nearest non-BN character before it, or sos at
            // the sequence start. Example: with sos R, NSM NSM becomes R R. BN is skipped and does
            // not update chrType.
            for (int i = 0; i < length; i++)
            {
                int pos = indices[i];
                BidiClass cc = (BidiClass)bc[pos];
                if (cc == BidiClass.BoundaryNeutral) continue;
                if (cc == BidiClass.NonspacingMark)
                {
                    // NSM after an isolate initiator or PDI becomes ON
                    if (IsIsolateInitiator(chrType) || chrType == BidiClass.PopDirectionalIsolate)
                        bc[pos] = (byte)BidiClass.OtherNeutral;
                    else
                        bc[pos] = (byte)chrType;
                    // Re-reading the rewritten class lets a following NSM copy the same resolved
                    // type.
                    cc = (BidiClass)bc[pos];
                }
                chrType = cc;
            }

            // W2: EN before AL → AN
            BidiClass alPrev = sos;
            // W2: alPrev holds the last strong type seen (L, R or AL), starting from sos. An EN
            // whose last strong type is AL becomes AN, so AL EN EN gives AL AN AN.
            for (int i = 0; i < length; i++)
            {
                int pos = indices[i];
                BidiClass cc = (BidiClass)bc[pos];
                if (cc == BidiClass.LeftToRight || cc == BidiClass.RightToLeft ||
                    (cc == BidiClass.ArabicLetter))
                    alPrev = cc;
                else if (cc == BidiClass.EuropeanNumber && alPrev == BidiClass.ArabicLetter)
                    bc[pos] = (byte)BidiClass.ArabicNumber;
            }

            // W3: AL → R
            for (int i = 0; i < length; i++)
            {
                int pos = indices[i];
                // W3 runs after W2, because W2 still needs to tell AL apart from R.
                if (bc[pos] == (byte)BidiClass.ArabicLetter)
                    bc[pos] = (byte)BidiClass.RightToLeft;
            }

            // W4: ES between ENs → EN; CS between ENs → EN; CS between ANs → AN
            for (int i = 0; i < length; i++)
            {
                int pos = indices[i];
                BidiClass cc = (BidiClass)bc[pos];
                if (cc != BidiClass.EuropeanSeparator && cc != BidiClass.CommonSeparator)
                    continue;
                // Neighbours are the nearest non-BN classes in sequence order, falling back to
                // sos/eos, which are never numbers. Rewrites made at earlier positions are already
                // visible. Example: EN CS EN becomes EN EN EN, while AN CS EN keeps its CS.
                BidiClass typeBefore = GetTypeBeforeInSequence(indices, bc, i, sos);
                BidiClass typeAfter = GetTypeAfterInSequence(indices, length, bc, i, eos);
                if (cc == BidiClass.EuropeanSeparator)
                {
                    if (typeBefore == BidiClass.EuropeanNumber && typeAfter == BidiClass.EuropeanNumber)
                        bc[pos] = (byte)BidiClass.EuropeanNumber;
                }
                else
                {
                    if (typeBefore == BidiClass.EuropeanNumber && typeAfter == BidiClass.EuropeanNumber)
                        bc[pos] = (byte)BidiClass.EuropeanNumber;
                    else if (typeBefore == BidiClass.ArabicNumber && typeAfter == BidiClass.ArabicNumber)
                        bc[pos] = (byte)BidiClass.ArabicNumber;
                }
            }

            // W5: ET after EN, or ET before EN → EN
            int seqIdx = 0;
            // W5: walks sequences of ET and treats each maximal span of ET and BN as one unit.
            while (seqIdx < length)
            {
                int pos = indices[seqIdx];
                if (bc[pos] != (byte)BidiClass.EuropeanTerminator)
                {
                    seqIdx++;
                    continue;
                }
                int etLow = seqIdx;
                int etHigh = seqIdx;
                // BNs are absorbed into the span so that ET BN ET is judged as a single sequence.
                while (etHigh + 1 < length)
                {
                    BidiClass next = (BidiClass)bc[indices[etHigh + 1]];
                    if (next != BidiClass.EuropeanTerminator && next != BidiClass.BoundaryNeutral)
                        break;
                    etHigh++;
                }
                BidiClass typeBefore = GetTypeBeforeInSequence(indices, bc, etLow, sos);
                BidiClass typeAfter = GetTypeAfterInSequence(indices, length, bc, etHigh, eos);
                // An EN on either side converts the whole span. Example: ET ET EN becomes EN EN
                // EN, and so does EN ET BN ET.
                if (typeBefore == BidiClass.EuropeanNumber || typeAfter == BidiClass.EuropeanNumber)
                {
                    // Only the ETs change; BNs inside the span keep their class.
                    for (int j = etLow; j <= etHigh; j++)
                        if (bc[indices[j]] == (byte)BidiClass.EuropeanTerminator)
                            bc[indices[j]] = (byte)BidiClass.EuropeanNumber;
                }
                // Resumes after the span so each ET span is judged once.
                seqIdx = etHigh + 1;
            }

            // W6: ES, CS, ET → ON
            for (int i = 0; i < length; i++)
            {
                // W6: separators and terminators that W4 and W5 did not turn into numbers become
                // ON.
                int pos = indices[i];
                BidiClass cc = (BidiClass)bc[pos];
                if (cc == BidiClass.EuropeanSeparator ||
                    cc == BidiClass.CommonSeparator ||
                    cc == BidiClass.EuropeanTerminator)
                    bc[pos] = (byte)BidiClass.OtherNeutral;
            }

            // W7: EN after L → L
            BidiClass lastStrongAfter = sos;
            // W7: an EN whose last preceding strong type, or sos if there is none, is L becomes L.
            // Example: with sos R, L EN gives L L but R EN stays R EN.
            for (int i = 0; i < length; i++)
            {
                int pos = indices[i];
                BidiClass cc = (BidiClass)bc[pos];
                if (cc == BidiClass.LeftToRight || cc == BidiClass.RightToLeft)
                    lastStrongAfter = cc;
                else if (cc == BidiClass.EuropeanNumber && lastStrongAfter == BidiClass.LeftToRight)
                    bc[pos] = (byte)BidiClass.LeftToRight;
            }
        }

        /// <summary>
        /// Returns the nearest non-BN class before the given slice position, or sos when none
        /// exists.
        /// </summary>
        private static unsafe BidiClass GetTypeBeforeInSequence(
            int* indices, byte* classes, int position, BidiClass sos)
        {
            for (int j = position - 1; j >= 0; j--)
            {
                BidiClass cc = (BidiClass)classes[indices[j]];
                if (cc != BidiClass.BoundaryNeutral) return cc;
            }
            return sos;
        }

        /// <summary>
        /// Returns the nearest non-BN class after the given slice position, or eos when none
        /// exists.
        /// </summary>
        private static unsafe BidiClass GetTypeAfterInSequence(
            int* indices, int length, byte* classes, int position, BidiClass eos)
        {
            for (int j = position + 1; j < length; j++)
            {
                BidiClass cc = (BidiClass)classes[indices[j]];
                if (cc != BidiClass.BoundaryNeutral) return cc;
            }
            return eos;
        }

        // ================================================================
        // Paired Bracket Resolution (UAX#9 §3.3.5 — BD16 + N0) — per sequence, slice-based
        // ================================================================

        private static unsafe void ResolvePairedBracketsForParagraph(
            int seqCount, in UnicodeTables t, in Scratch s, int* codePoints)
        {
            // Brackets are paired and resolved per sequence, in build order.
            for (int seqIndex = 0; seqIndex < seqCount; seqIndex++)
                ResolvePairedBracketsForSequence(s.sequences[seqIndex], in t, in s, codePoints);
        }

        private static unsafe void ResolvePairedBracketsForSequence(
            BidiIsoSeq sequence, in UnicodeTables t, in Scratch s, int* codePoints)
        {
            byte* bc = s.bidiClasses;
            BidiBracketPair* pairStack = s.bracketPairs;

            // Opener slice indices and their expected closing brackets are held in parallel stacks
            // bounded by the BD16 depth.
            int* openingStack = stackalloc int[MaxPairingDepth];
            int* expectedCloseStack = stackalloc int[MaxPairingDepth];
            int stackDepth = 0, pairCount = 0;

            int* indices = s.sequenceIndices + sequence.indexStart;
            int length = sequence.indexLength;

            for (int i = 0; i < length; i++)
            {
                int position = indices[i];
                // Only characters still ON are candidates, so brackets that an override or the
                // weak rules turned into another class are never paired.
                if ((BidiClass)bc[position] != BidiClass.OtherNeutral) continue;
                int cp = codePoints[position];
                var bracketType = t.GetPairedBracketType(cp);

                if (bracketType == BidiPairedBracketType.Open)
                {
                    // A 64th unclosed opener abandons pairing for this sequence completely. Pairs
                    // found so far are dropped too, so no bracket in the sequence is resolved.
                    if (stackDepth >= MaxPairingDepth) { pairCount = 0; break; }
                    // Slice indices are stored rather than text positions, so the enclosed and
                    // preceding scans below walk the sequence, not the raw text.
                    openingStack[stackDepth] = i;
                    expectedCloseStack[stackDepth++] = CanonicalBracket(t.GetPairedBracket(cp));
                }
                else if (bracketType == BidiPairedBracketType.Close)
                {
                    // The closer is compared in canonical form against each opener's canonical
                    // expected partner.
                    int target = CanonicalBracket(cp);
                    // Searches from the innermost opener outward. A match pops that opener and
                    // every opener above it; an unmatched closer leaves the stack as it is.
                    // Example: in ( [ ) the ) pairs with ( and the [ is discarded.
                    for (int j = stackDepth - 1; j >= 0; j--)
                    {
                        if (expectedCloseStack[j] == target)
                        {
                            pairStack[pairCount++] = new BidiBracketPair { open = openingStack[j], close = i };
                            stackDepth = j;
                            break;
                        }
                    }
                }
            }

            if (pairCount == 0) return;

            // Pairs are recorded in closing order. Insertion sort reorders them by opener so that
            // outer and earlier pairs are resolved first.
            for (int a = 1; a < pairCount; a++)
            {
                var key = pairStack[a];
                int b = a - 1;
                while (b >= 0 && pairStack[b].open > key.open) { pairStack[b + 1] = pairStack[b]; b--; }
                pairStack[b + 1] = key;
            }

            BidiClass seqEmbeddingDir = GetStrongTypeFromLevel(sequence.level);
            // sos is the default when no strong type precedes an opener.
            BidiClass seqOppositeDir = (BidiClass)sequence.sos;

            for (int pi = 0; pi < pairCount; pi++)
            {
                int openPos = pairStack[pi].open;
                int closePos = pairStack[pi].close;

                BidiClass enclosedEmbed = BidiClass.OtherNeutral;
                BidiClass enclosedOpp = BidiClass.OtherNeutral;

                // EN and AN count as R here. The scan stops at the first character matching the
                // embedding direction, since that alone decides the pair.
                for (int k = openPos + 1; k < closePos; k++)
                {
                    int seqK = indices[k];
                    BidiClass type = MapToStrongTypeForNeutrals((BidiClass)bc[seqK]);
                    if (type != BidiClass.LeftToRight && type != BidiClass.RightToLeft)
                        continue;
                    if (type == seqEmbeddingDir)
                    {
                        enclosedEmbed = seqEmbeddingDir;
                        break;
                    }
                    enclosedOpp = type;
                }

                BidiClass result = BidiClass.OtherNeutral;

                // N0 b: an enclosed strong type matching the embedding direction gives the pair
                // that direction.
                if (enclosedEmbed == seqEmbeddingDir)
                {
                    result = seqEmbeddingDir;
                }
                else if (enclosedOpp == BidiClass.LeftToRight || enclosedOpp == BidiClass.RightToLeft)
                {
                    // N0 c: only opposite-direction types are enclosed, so the nearest strong type
                    // before the opener decides. Taking it as is gives the opposite direction when
                    // the context agrees with it and the embedding direction otherwise. Example:
                    // level 0, enclosed R, preceding R gives R; preceding L gives L.
                    BidiClass prevStrong = seqOppositeDir;
                    for (int k = openPos - 1; k >= 0; k--)
                    {
                        int seqK = indices[k];
                        BidiClass cc = (BidiClass)bc[seqK];
                        BidiClass strongType = MapToStrongTypeForNeutrals(cc);
                        if (strongType == BidiClass.LeftToRight || strongType == BidiClass.RightToLeft)
                        { prevStrong = strongType; break; }
                    }

                    result = prevStrong;
                }

                // A pair with no strong type inside stays ON and is left for N1/N2.
                if (result != BidiClass.OtherNeutral)
                {
                    // Brackets are rewritten immediately, so later pairs see earlier resolved
                    // brackets as strong types in their scans.
                    bc[indices[openPos]] = (byte)result;
                    bc[indices[closePos]] = (byte)result;
                }
            }

            for (int pi = 0; pi < pairCount; pi++)
            {
                BidiBracketPair pair = pairStack[pi];
                byte bracketType = bc[indices[pair.open]];
                if (bracketType == (byte)BidiClass.LeftToRight || bracketType == (byte)BidiClass.RightToLeft)
                {
                    // W1 gave NSMs after a bracket the bracket's ON class, so they are brought in
                    // line with its new type here.
                    SetFollowingMarks(indices, pair.open, length, s.originalClasses, bc, bracketType);
                    SetFollowingMarks(indices, pair.close, length, s.originalClasses, bc, bracketType);
                }
            }
        }

        private static unsafe void SetFollowingMarks(
            int* indices, int position, int seqLen, byte* originalClasses, byte* bidiClasses, byte type)
        {
            // Scans forward by original class. BNs are passed over, the first non-NSM ends the
            // scan, and each NSM between is set to the bracket's type.
            for (int k = position + 1; k < seqLen; k++)
            {
                int seqK = indices[k];
                BidiClass orig = (BidiClass)originalClasses[seqK];
                if (orig == BidiClass.BoundaryNeutral) continue;
                if (orig != BidiClass.NonspacingMark) break;
                bidiClasses[seqK] = type;
            }
        }

        /// <summary>
        /// Folds one specific code point onto another before comparison, so either form closes an
        /// opener whose expected partner folds the same way. All other code points pass through
        /// unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static int CanonicalBracket(int cp) => cp switch
        {
            0x232A => 0x3009,
            _ => cp
        };

        // ================================================================
        // Neutral and isolate type resolution (UAX#9 §3.3.5 — N0/N1/N2)
        // per sequence, slice-based with sos/eos as BidiClass stored on the sequence struct
        // ================================================================

        private static unsafe void ResolveNeutralTypesWithSequences(int seqCount, in Scratch s)
        {
            // N1/N2 over maximal spans of neutral classes in each sequence, which include BN, S,
            // WS, ON and the isolate controls.
            byte* bc = s.bidiClasses;

            for (int seqIndex = 0; seqIndex < seqCount; seqIndex++)
            {
                BidiIsoSeq seq = s.sequences[seqIndex];
                int* indices = s.sequenceIndices + seq.indexStart;
                int length = seq.indexLength;

                BidiClass sos = (BidiClass)seq.sos;
                BidiClass eos = (BidiClass)seq.eos;

                int pos = 0;
                while (pos < length)
                {
                    int index = indices[pos];
                    if (!IsNeutralType((BidiClass)bc[index]))
                    {
                        pos++;
                        continue;
                    }

                    // Extends the span across every consecutive neutral in slice order.
                    int nobtLow = pos;
                    int nobtHigh = pos;
                    while (nobtHigh + 1 < length && IsNeutralType((BidiClass)bc[indices[nobtHigh + 1]]))
                        nobtHigh++;

                    BidiClass leadType = BidiClass.OtherNeutral;
                    bool hasLead = false;

                    // The lead type is the nearest earlier character that maps to a strong type,
                    // with EN and AN counting as R. Other classes, such as B, are passed over.
                    for (int i = nobtLow - 1; i >= 0; i--)
                    {
                        int si = indices[i];
                        BidiClass cc = (BidiClass)bc[si];
                        if (cc == BidiClass.BoundaryNeutral) continue;

                        BidiClass mapped = MapToStrongTypeForNeutrals(cc);
                        if (mapped != BidiClass.OtherNeutral) { leadType = mapped; hasLead = true; break; }
                    }
                    // Without one in the sequence, sos stands in as the lead type.
                    if (!hasLead) leadType = MapToStrongTypeForNeutrals(sos);

                    BidiClass trailType = BidiClass.OtherNeutral;
                    bool hasTrail = false;

                    for (int i = nobtHigh + 1; i < length; i++)
                    {
                        int si = indices[i];
                        BidiClass cc = (BidiClass)bc[si];
                        if (cc == BidiClass.BoundaryNeutral) continue;

                        BidiClass mapped = MapToStrongTypeForNeutrals(cc);
                        if (mapped != BidiClass.OtherNeutral) { trailType = mapped; hasTrail = true; break; }
                    }
                    // Without one in the sequence, eos stands in as the trail type.
                    if (!hasTrail) trailType = MapToStrongTypeForNeutrals(eos);

                    BidiClass resolved;
                    // N1: matching sides give the span that type, for example R ON EN gives R. N2:
                    // otherwise the span takes the embedding direction, so L WS R at level 0 gives
                    // L.
                    if (leadType != BidiClass.OtherNeutral && leadType == trailType)
                        resolved = leadType;
                    else
                        resolved = (seq.level & 1) == 0 ? BidiClass.LeftToRight : BidiClass.RightToLeft;

                    // When both sides came from sos/eos, isolate controls in the span keep their
                    // class and only the other neutrals are resolved.
                    bool keepIsolateControls = !hasLead && !hasTrail;
                    for (int i = nobtLow; i <= nobtHigh; i++)
                    {
                        int si = indices[i];
                        BidiClass cc = (BidiClass)bc[si];
                        // BN keeps its class, so it is never raised in the implicit pass.
                        if (cc == BidiClass.BoundaryNeutral) continue;
                        if (keepIsolateControls && IsIsolateControl(cc)) continue;
                        if (IsNeutralType(cc)) bc[si] = (byte)resolved;
                    }
                    pos = nobtHigh + 1;
                }
            }
        }

        private static unsafe void ResolveImplicitLevelsForParagraph(
            int start, int end, byte* bidiClasses, byte* levels)
        {
            // Walks runs of equal level within the paragraph. The rules depend only on each
            // character's own level and class.
            int i = start;
            while (i <= end)
            {
                byte pl = levels[i];
                int runLow = i;
                int runHigh = i;

                while (runHigh + 1 <= end && levels[runHigh + 1] == pl)
                    runHigh++;

                // I1 at even levels: R and AL go up one, EN and AN go up two. Example: at level 0,
                // R gives 1 and EN gives 2.
                if ((pl & 1) == 0)
                {
                    for (int j = runLow; j <= runHigh; j++)
                    {
                        BidiClass cc = (BidiClass)bidiClasses[j];
                        if (cc == BidiClass.RightToLeft || cc == BidiClass.ArabicLetter) levels[j] = (byte)(pl + 1);
                        else if (cc == BidiClass.EuropeanNumber || cc == BidiClass.ArabicNumber) levels[j] = (byte)(pl + 2);
                    }
                }
                else
                {
                    // I2 at odd levels: L, EN and AN go up one. Example: at level 1, L gives 2.
                    for (int j = runLow; j <= runHigh; j++)
                    {
                        BidiClass cc = (BidiClass)bidiClasses[j];
                        if (cc == BidiClass.LeftToRight || cc == BidiClass.EuropeanNumber || cc == BidiClass.ArabicNumber)
                            levels[j] = (byte)(pl + 1);
                    }
                }

                i = runHigh + 1;
            }
        }

        private static unsafe void ApplyLineBreakRuleL1ForParagraph(
            byte* originalClasses, int start, int end, byte paragraphBaseLevel,
            byte* levels)
        {
            // An empty range leaves levels untouched.
            if (start > end) return;

            int paragraphStart = start;
            int paragraphEnd = end;

            // L1 by original class: each segment or paragraph separator is reset to the paragraph
            // level.
            for (int i = paragraphStart; i <= paragraphEnd; i++)
            {
                BidiClass orig = (BidiClass)originalClasses[i];
                if (orig == BidiClass.SegmentSeparator || orig == BidiClass.ParagraphSeparator)
                {
                    levels[i] = paragraphBaseLevel;
                    // The characters right before a separator for which IsL1Trailing holds are
                    // reset too, stopping at the first that fails.
                    for (int j = i - 1; j >= paragraphStart; j--)
                    {
                        BidiClass jbc = (BidiClass)originalClasses[j];
                        if (!jbc.IsL1Trailing()) break;
                        levels[j] = paragraphBaseLevel;
                    }
                }
            }

            // The same reset applies to the trailing characters at the paragraph's end.
            for (int j = paragraphEnd; j >= paragraphStart; j--)
            {
                BidiClass jbc = (BidiClass)originalClasses[j];
                if (!jbc.IsL1Trailing())
                    break;

                levels[j] = paragraphBaseLevel;
            }
        }

        // ================================================================
        // Helpers
        // ================================================================

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static bool IsIsolateInitiator(BidiClass bc)
            => bc == BidiClass.LeftToRightIsolate || bc == BidiClass.RightToLeftIsolate || bc == BidiClass.FirstStrongIsolate;

        /// <summary>
        /// Unlike IsIsolateInitiator, this includes PDI. Neutral resolution uses it to keep every
        /// isolate control unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static bool IsIsolateControl(BidiClass bc)
            => bc == BidiClass.LeftToRightIsolate || bc == BidiClass.RightToLeftIsolate ||
               bc == BidiClass.FirstStrongIsolate || bc == BidiClass.PopDirectionalIsolate;

        /// <summary>
        /// B is not in this set, so a paragraph separator ends a neutral span. BN is included, so
        /// it joins spans without being rewritten.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static bool IsNeutralType(BidiClass bc) => bc switch
        {
            BidiClass.BoundaryNeutral or BidiClass.SegmentSeparator or BidiClass.WhiteSpace or
            BidiClass.OtherNeutral or
            BidiClass.LeftToRightIsolate or BidiClass.RightToLeftIsolate or
            BidiClass.FirstStrongIsolate or BidiClass.PopDirectionalIsolate => true,
            _ => false
        };

        /// <summary>
        /// Strong view used by N0–N2: EN and AN count as R, and anything not strong maps to ON,
        /// meaning no direction.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static BidiClass MapToStrongTypeForNeutrals(BidiClass bc) => bc switch
        {
            BidiClass.LeftToRight => BidiClass.LeftToRight,
            BidiClass.RightToLeft or BidiClass.EuropeanNumber or BidiClass.ArabicNumber => BidiClass.RightToLeft,
            _ => BidiClass.OtherNeutral
        };

        /// <summary>
        /// Even levels map to L and odd levels to R.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static BidiClass GetStrongTypeFromLevel(byte level)
            => (level & 1) != 0 ? BidiClass.RightToLeft : BidiClass.LeftToRight;

        /// <summary>
        /// One entry of the directional status stack.
        /// </summary>
        private struct EmbeddingState
        {
            public byte level;
            /// <summary>
            /// 0 means no override, 1 forces L and 2 forces R on the characters that follow.
            /// </summary>
            public sbyte overrideStatus;
            /// <summary>
            /// Set on entries pushed by isolate initiators. PDF will not pop such an entry, and PDI
            /// pops down through the nearest one.
            /// </summary>
            public bool isIsolate;
        }

        /// <summary>
        /// Caller-owned buffers passed to the stages as a single value.
        /// </summary>
        private struct Scratch
        {
            public unsafe byte* bidiClasses;
            public unsafe byte* originalClasses;
            /// <summary>
            /// Paragraph-relative positions of an isolate's matching PDI, or -1 when unmatched.
            /// </summary>
            public unsafe int* isolateToPdi;
            /// <summary>
            /// Paragraph-relative positions of a PDI's matching initiator, or -1 when unmatched.
            /// </summary>
            public unsafe int* pdiToIsolate;
            public unsafe int* isolateStack;
            public unsafe BidiLevelRun* levelRuns;
            /// <summary>
            /// Indexed by absolute position, so it needs room for the whole input, not just one
            /// paragraph.
            /// </summary>
            public unsafe int* runIndexByPosition;
            /// <summary>
            /// Holds every sequence's positions back to back. Each BidiIsoSeq addresses its own
            /// part through indexStart and indexLength.
            /// </summary>
            public unsafe int* sequenceIndices;
            public unsafe BidiIsoSeq* sequences;
            /// <summary>
            /// Receives one sequence's bracket pairs at a time, holding slice indices of the opener
            /// and closer.
            /// </summary>
            public unsafe BidiBracketPair* bracketPairs;
        }
    }
}
