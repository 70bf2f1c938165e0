using System;
using System.Collections.Generic;

namespace BelraLix
{
    // Finds the font size and the fit budgets at which a fitted control's measure holds. What it
    // adjusts is a list of FitSteps, each driven by a fraction in [0,1], and what it measures is a
    // probe, so the same search serves height fitting and whole-word fitting.
    internal static class FitSolver
    {
        // Width of the fraction bracket below which the per-step search stops, and the most
        // iterations it spends on one step.
        const float FractionEpsilon = 1f / 256f;
        const int FractionIterations = 6;

        // Budgets are solved at the maximum size first. If they cannot make the text fit there, the
        // size search runs with the budgets that the failed solve composed, and the budgets are then
        // solved again at the size it chose.
        internal static float Solve(TextProcessor processor, IReadOnlyList<FitStep> steps, float minSize, float maxSize,
            float targetWidth, float targetHeight, TextProcessSettings settings, bool apply,
            out FitBudgets chosen)
        {
            settings = processor.PrepareSettings(settings);
            processor.BeginFitProbes();

            // With no steps the budgets stay Identity and only the size search runs.
            if (steps is null || steps.Count == 0)
            {
                chosen = FitBudgets.Identity;
                return processor.FindOptimalFontSizeCore(minSize, maxSize, targetWidth, targetHeight,
                    settings, chosen);
            }

            float size = maxSize;
            FitProbe probe = FitProbe.Height(maxSize, targetWidth, targetHeight, settings);
            if (!TrySolve(processor, steps, probe, out chosen))
            {
                size = processor.FindOptimalFontSizeCore(minSize, maxSize, targetWidth, targetHeight,
                    settings, chosen);
                // The chosen size changed, so the probe's key did too.
                probe = FitProbe.Height(size, targetWidth, targetHeight, settings);
                // Its result is not checked; if the budgets still cannot make the text fit at this
                // size, chosen is the full composition.
                TrySolve(processor, steps, probe, out chosen);
            }

            if (apply)
            {
                processor.ApplyFitAdjustments(chosen);
            }
            return size;
        }

        // A whole-word control never probes a rendered height, so its budgets are solved against
        // the width alone. The result is clamped to [minSize, maxSize].
        internal static float SolveWholeWord(TextProcessor processor, IReadOnlyList<FitStep> steps,
            float minSize, float maxSize, float targetWidth, bool apply, out FitBudgets chosen)
        {
            processor.ResetFitAdjustments();
            processor.EnsureLines(targetWidth, maxSize, true);

            chosen = FitBudgets.Identity;
            float size = processor.WholeWordCap(targetWidth);
            // A non-positive width or a cap already at maxSize skips the budget solve, leaving
            // chosen as Identity.
            if (size < maxSize && targetWidth > 0f && steps is not null && steps.Count > 0)
            {
                FitProbe probe = FitProbe.WholeWord(maxSize, targetWidth);
                size = TrySolve(processor, steps, probe, out chosen)
                    ? maxSize
                    : processor.MeasureWholeWordCap(targetWidth, maxSize, chosen);
            }

            if (apply)
            {
                processor.ApplyFitAdjustments(chosen);
            }
            // For example, with min 8 and max 24, a size of 30 returns 24 and 5 returns 8; a NaN
            // size fails both comparisons and returns minSize.
            return size >= maxSize ? maxSize : size > minSize ? size : minSize;
        }

        // Budgets composed from fractions, and whether that composition makes the measure hold.
        //
        // The steps are raised to full one at a time in their declared order until the measure holds.
        // The step at which it first holds is then lowered as far as it can go, and after it each
        // earlier step is lowered in turn, trying zero first. If even every step at full does not
        // hold, the full composition is returned together with false.
        static bool TrySolve(TextProcessor processor, IReadOnlyList<FitStep> steps, FitProbe probe,
            out FitBudgets chosen)
        {
            // Identity is exactly apply-off fitting, so if it holds there is nothing to save.
            FitBudgets identity = FitBudgets.Identity;
            if (probe.Measure(processor, identity) <= probe.target)
            {
                chosen = identity;
                return true;
            }

            Span<float> fractions = stackalloc float[steps.Count];
            int firstSaturated = -1;
            for (int i = 0; i < fractions.Length; i++)
            {
                fractions[i] = 1f;
                // Steps before i stay at full, so each try adds one more step at full on top of
                // the earlier ones.
                if (FractionsReach(processor, steps, fractions, probe))
                {
                    firstSaturated = i;
                    break;
                }
            }

            if (firstSaturated < 0)
            {
                chosen = Compose(steps, fractions);
                return false;
            }

            // Zero is not tried here: with the earlier steps at full and this one at zero, the
            // composition already failed in the loop above, or as Identity when it is the first
            // step.
            MinimizeFraction(processor, steps, fractions, firstSaturated, false, probe);
            // Each earlier step is lowered with every other fraction as left by the steps lowered
            // before it, so the order can change the result.
            for (int i = 0; i < firstSaturated; i++)
            {
                MinimizeFraction(processor, steps, fractions, i, true, probe);
            }
            chosen = Compose(steps, fractions);
            return true;
        }

        static FitBudgets Compose(IReadOnlyList<FitStep> steps, ReadOnlySpan<float> fractions)
        {
            FitBudgets result = FitBudgets.Identity;
            for (int i = 0; i < fractions.Length; i++)
            {
                steps[i].Apply(ref result, fractions[i]);
            }
            return result;
        }

        // The compositional measure. The probe owns both the quantity and its direction.
        static float FractionsValue(TextProcessor processor, IReadOnlyList<FitStep> steps,
            ReadOnlySpan<float> fractions, FitProbe probe)
        {
            FitBudgets budgets = Compose(steps, fractions);
            return probe.Measure(processor, budgets);
        }

        static bool FractionsReach(TextProcessor processor, IReadOnlyList<FitStep> steps,
            ReadOnlySpan<float> fractions, FitProbe probe)
        {
            return FractionsValue(processor, steps, fractions, probe) <= probe.target;
        }

        // Smallest fraction in [0,1] of the step at index for which the measure still holds. The
        // caller runs it only once a fraction of one is known to hold.
        //
        // Each split is the root of the line through the last two measurements where that root lies
        // inside the bracket, and the midpoint otherwise. The search stops after FractionIterations
        // splits or once the bracket is narrower than FractionEpsilon.
        static void MinimizeFraction(TextProcessor processor, IReadOnlyList<FitStep> steps,
            Span<float> fractions, int index, bool tryZero, FitProbe probe)
        {
            // The infeasible bound is never known to hold and the feasible bound always is;
            // (valueA, valueB) and (valueC, valueD) are the older and newer fraction and measure
            // pairs, NaN until sampled.
            float infeasibleBound = 0f, feasibleBound = 1f;
            float valueA = float.NaN, valueB = float.NaN;
            float valueC = float.NaN, valueD = float.NaN;

            if (tryZero)
            {
                fractions[index] = 0f;
                valueD = FractionsValue(processor, steps, fractions, probe);
                if (valueD <= probe.target)
                {
                    // Zero fits, so there is nothing smaller to look for.
                    return;
                }
                // Zero becomes the newest sample, so one more sample allows an interpolated split.
                valueC = 0f;
            }

            // Six bisections alone leave a bracket of 1/64, so the FractionEpsilon stop is reached
            // only when interpolated splits narrow it faster.
            for (int i = 0; i < FractionIterations && feasibleBound - infeasibleBound > FractionEpsilon; i++)
            {
                // For example, samples (0.5, 12) and (0.75, 8) with a target of 10 give a slope of
                // -16 and a split of 0.75 - 0.125 = 0.625.
                float split = InterpolateFraction(valueA, valueB, valueC, valueD, probe.target);
                // The negated test also rejects a NaN split, falling back to bisection.
                if (!(split > infeasibleBound && split < feasibleBound))
                {
                    split = (infeasibleBound + feasibleBound) * 0.5f;
                }

                fractions[index] = split;
                float value = FractionsValue(processor, steps, fractions, probe);
                valueA = valueC;
                valueB = valueD;
                valueC = split;
                valueD = value;
                if (value <= probe.target)
                {
                    feasibleBound = split;
                }
                else
                {
                    infeasibleBound = split;
                }
            }

            // The feasible bound is the smallest fraction known to hold.
            fractions[index] = feasibleBound;
        }

        // Root of the line through two points, or NaN where the pair cannot speak about a target.
        //
        // Saturated endpoints would divide by a meaningless span and hand back a fraction of
        // arbitrary magnitude, so they yield NaN as well.
        static float InterpolateFraction(float a, float valueA, float b, float valueB, float target)
        {
            if (float.IsNaN(valueA) || float.IsNaN(valueB) || IsSaturated(valueA) || IsSaturated(valueB))
            {
                return float.NaN;
            }

            float slope = (valueB - valueA) / (b - a);
            if (!(slope < 0f))
            {
                // Only a falling line says where raising the fraction reaches the target.
                return float.NaN;
            }
            return b + (target - valueB) / slope;
        }

        static bool IsSaturated(float value) => value >= float.MaxValue || value <= float.MinValue;

        // The question a solve asks of a composed budget set. The height and whole-word measures
        // share the composition and the descent; only the measured quantity and its direction differ.
        readonly struct FitProbe
        {
            readonly bool wholeWord;
            readonly float fontSize;
            readonly float targetWidth;
            readonly TextProcessSettings settings;

            // The target the measure must reach at or below. Whole-word mode negates into the same
            // direction as the measure itself.
            internal readonly float target;

            FitProbe(bool wholeWord, float fontSize, float targetWidth, float target,
                TextProcessSettings settings)
            {
                this.wholeWord = wholeWord;
                this.fontSize = fontSize;
                this.targetWidth = targetWidth;
                this.settings = settings;
                this.target = target;
            }

            internal static FitProbe Height(float fontSize, float targetWidth, float targetHeight,
                TextProcessSettings settings) =>
                new(false, fontSize, targetWidth, targetHeight, settings);

            internal static FitProbe WholeWord(float fontSize, float targetWidth) =>
                new(true, fontSize, targetWidth, -fontSize, settings: default);

            internal float Measure(TextProcessor processor, FitBudgets budgets)
            {
                return wholeWord
                    ? -processor.MeasureWholeWordCap(targetWidth, fontSize, budgets)
                    : processor.MeasureFitHeight(fontSize, targetWidth, settings, budgets);
            }
        }
    }
}
